/*
 * Checks the reader's smaller helpers through full App starts: the reading canvas switching
 * between world and screen space, password showing with the VR keyboard, the help link, tooltips,
 * VR preset paging, the quit sequence, the test-only buttons, and the editor's first load. Most
 * tests drive the UI with Do and wait on later frames with Until. The quit test builds on
 * ReadingTests.Open and reopens the data folder to see what was saved.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEditor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("app")]
public class HelperTests
{
    readonly Service service;
    public HelperTests(Service service) { this.service = service; }

    [Fact]
    public void ReadingPanelSwitchesToTheScreenAndBack()
    {
        using var app = new App(service);
        var canvas = app.Get<Canvas>("WorldCanvas");
        var rect = (RectTransform)canvas.transform;
        // In its default world-space mode the canvas renders through the main camera.
        Assert.Equal(app.Get<Camera>("MainCamera"), canvas.worldCamera);

        app.Do("click CanvasModeButton");
        Assert.Equal((RenderMode.ScreenSpaceOverlay, null, "CanvasOverlay"), (canvas.renderMode, canvas.worldCamera, app.Get<Image>("CanvasModeButton").sprite.name));
        // In overlay mode the scaler keeps a 1200 by 800 reference resolution, while the canvas
        // rect takes 1920 by 1080.
        Assert.Equal(new Vector2(1200, 800), app.Get<CanvasScaler>("WorldCanvas").referenceResolution);
        Assert.Equal(new Vector2(1920, 1080), rect.sizeDelta);

        app.Do("click CanvasModeButton");
        Assert.Equal((RenderMode.WorldSpace, app.Get<Camera>("MainCamera")), (canvas.renderMode, canvas.worldCamera));
        // Switching back restores the world position and the 1200 by 800 size, not the overlay
        // size.
        Assert.Equal((new Vector3(0, 1.5f, 2), new Vector2(1200, 800)), (rect.position, rect.sizeDelta));
    }

    [Fact]
    public void PasswordShowsAndHidesAndTheVrKeyboardFollows()
    {
        // Starts on the vr platform, so the VRKeyboardField is present to follow the password
        // state.
        using var app = new App(service, "vr");
        app.Do("click LibraryButton");
        app.Do("type PasswordField secret");
        // The show command prints the panel's state, and a hidden password appears as asterisks,
        // six for the six letters.
        Assert.Contains("PasswordField: [******]", app.Do("show LoginPanel"));
        app.Do("click ShowPasswordButton");
        Assert.Contains("PasswordField: [secret]", app.Do("show LoginPanel"));
        // The VR keyboard field's content type switches between Standard and Password along with
        // the show button.
        Assert.Equal(TMP_InputField.ContentType.Standard, app.Get<TMP_InputField>("VRKeyboardField").contentType);
        app.Do("click ShowPasswordButton");
        Assert.Equal(TMP_InputField.ContentType.Password, app.Get<TMP_InputField>("VRKeyboardField").contentType);
    }

    [Fact]
    public void HelpLinkOpensOnlyOnlineAndAfterConfirmation()
    {
        using var app = new App(service);
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured to see whether the URL was opened. The finally block puts the
        // old writer back even when an assertion fails.
        Console.SetOut(output);
        try
        {
            // While offline, the help button only sets a message and asks nothing.
            app.Do("offline on");
            app.Do("click HelpButton");
            Assert.Equal("No internet connection available.", app.Text("HelpMessage"));
            Assert.False(app.Shown("MessagePanel"));

            app.Do("offline off");
            app.Do("click HelpButton");
            Assert.Equal("", app.Text("HelpMessage"));
            Assert.Equal("Open the vbook guide in your browser?", app.Text("MessagePanel/Message"));
            app.Do("click NoButton");
            // Declining prints nothing, so only Yes leads to the URL being opened.
            Assert.Equal("", output.ToString());
            app.Do("click HelpButton");
            app.Do("click YesButton");
            Assert.Equal("Opening URL: https://vbook.example/guide", output.ToString().Trim());
            Assert.False(app.Shown("MessagePanel"));
        }
        finally { Console.SetOut(console); }
    }

    [Fact]
    public void TooltipsVrPresetPagesAndBackgroundRunning()
    {
        using (var app = new App(service))
        {
            Assert.True(Application.runInBackground);
            // A start makes the app run in the background and keeps the screen from sleeping.
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            app.LogIn();
            // Pointing at a remote book on pc shows the overlay tooltip and not the world one.
            // Pointing with no target clears it.
            app.Do("point RemoteBookButton#1");
            Assert.Equal("Download this vbook", app.Text("TooltipOverlayText"));
            Assert.True(app.Shown("TooltipOverlay") && !app.Shown("TooltipWorld"));
            app.Do("point");
            Assert.False(app.Shown("TooltipOverlay"));
        }

        using var vr = new App(service, "vr");
        vr.Do("click SettingsButton");
        vr.Do("click InputTabButton");
        // The presets start at the first position, so the previous button is off. Each next click
        // moves the scroll by 0.5, and the buttons change only on later frames, hence Until. Two
        // clicks reach 1.0 and disable the next button.
        Assert.False(vr.Get<Button>("VRPreviousPresetButton").interactable);
        vr.Do("click VRNextPresetButton");
        vr.Until(() => vr.Get<Button>("VRPreviousPresetButton").interactable);
        Assert.Equal(0.5f, vr.Get<ScrollRect>("VRPresetsScrollView").horizontalNormalizedPosition, 3);
        vr.Do("click VRNextPresetButton");
        vr.Until(() => !vr.Get<Button>("VRNextPresetButton").interactable);
        Assert.Equal(1f, vr.Get<ScrollRect>("VRPresetsScrollView").horizontalNormalizedPosition, 3);
    }

    [Fact]
    public void QuitAsksThenPausesTheDownloadForgetsTheUserAndCleansUp()
    {
        using var app = new App(service);
        app.LogIn();
        app.Download(1);
        var scene = ReadingTests.Open(app);
        app.Do("click NextSceneButton");
        app.Until(() => app.Text("SceneNumber") == "2/3");
        // A file left in the temporary cache must be gone after the quit.
        File.WriteAllText(Path.Combine(Application.temporaryCachePath, "leftover.mp3"), "x");
        app.Do("click LibraryButton");
        app.ShowSecondPage();
        var temp = app.TempFolderOf("odyssey.vbook");
        app.Do("click RemoteBookButton#1");
        // Waits up to 20 seconds until the Odyssey download has written at least one block, so the
        // quit lands in the middle of a download.
        app.Until(() => Directory.Exists(temp) && Directory.GetFiles(temp, "block_*").Length >= 1, 20);

        app.Do("click QuitButton");
        Assert.Equal("Are you sure you want to close the app and end your reading session?", app.Text("MessagePanel/Message"));
        app.Do("click YesButton");

        Assert.True(app.Host.HasQuit);
        // The blocks written so far are kept rather than deleted, while the cache is emptied.
        Assert.True(Directory.GetFiles(temp, "block_*").Length >= 1);
        Assert.Empty(Directory.GetFiles(Application.temporaryCachePath));
        // Quitting drops the saved token and marks the app as closing.
        Assert.False(PlayerPrefs.HasKey(app.Scene.Api.AUTHTOKENkey));
        Assert.True(GenericUtilities.isAppClosing);
        using var again = new App(service, data: app.Data);
        // isLoggedIn is set directly, as DatabaseTests does before using the store, instead of
        // logging in again.
        GenericUtilities.isLoggedIn = true;
        // After the restart the store must still hold scene number 1 for id 101 and a temp entry
        // for id 105.
        Assert.Equal(1, DatabaseManager.GetVBookById(101).SavedSceneNumber);
        Assert.NotNull(DatabaseManager.GetTempVBookById(105));
    }

    [Fact]
    public void TestHelpersWrongTokenFakeDeviceAndRandomBackground()
    {
        using (var app = new App(service, test: true))
        {
            app.LogIn();
            var token = app.Scene.Api.loginDataSO.loginData.authToken;
            // The test-only button changes the stored token in its last character only, and the
            // in-memory token becomes that stored value.
            app.Do("click TestWrongTokenButton");
            var stored = PlayerPrefsUtility.GetAndDecryptStringFromBase64(app.Scene.Api.AUTHTOKENkey);
            Assert.Equal((token.Substring(0, token.Length - 1), app.Scene.Api.loginDataSO.loginData.authToken), (stored.Substring(0, stored.Length - 1), stored));
            Assert.NotEqual(token, stored);
            // Refreshing with the changed token ends the session at the login panel.
            app.Do("click RefreshButton");
            app.Until(() => app.Shown("LoginPanel"));
            Assert.False(GenericUtilities.isLoggedIn);
        }

        string foreign;
        using (var other = new App(service, deviceId: "device-X"))
        {
            other.LogIn();
            foreign = Path.Combine(other.Persistent, "anti_doto.dot");
        }
        using (var app = new App(service, test: true))
        {
            // The Fake subfolder holds a store created by device-X. On this test start, reopening
            // the library must reject it and remove the folder.
            Directory.CreateDirectory(Path.Combine(app.Persistent, "Fake"));
            File.Copy(foreign, Path.Combine(app.Persistent, "Fake", "anti_doto.dot"));
            app.LogIn();
            app.Do("click CloseLibraryButton");
            app.Do("click LibraryButton");
            app.Until(() => app.Shown("InvalidDbPanel"));
            Assert.False(Directory.Exists(Path.Combine(app.Persistent, "Fake")));
        }

        using (var app = new App(service, test: true))
        {
            // Test starts show a canvas-background label, which names the image in use once a book
            // is open.
            Assert.True(app.Shown("TestCanvasBackground"));
            ReadingTests.Open(app);
            Assert.StartsWith("TEST canvasImage: ", app.Text("TestCanvasBackgroundText"));
        }
    }

    [Fact]
    public void EditorLoadOpensTheReadmeLayoutOnce()
    {
        // The first editor load returns the readme layout path and marks the Readme asset as
        // loaded. The second load, with loadedLayout now set, returns null.
        Assert.Equal("Assets/ExampleRes/Help/readme.wlt", Program.LoadEditor());
        Assert.True(((Readme)AssetDatabase.LoadMainAssetAtPath("Assets/Readme.asset")).loadedLayout);
        Assert.Null(Program.LoadEditor());
    }
}
