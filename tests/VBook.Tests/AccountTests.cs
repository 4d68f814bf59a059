/*
 * Runs whole starts of the reader against the shared book service to check the account flow: the
 * release check at start, login and its refusals, remembered sessions, and logout. Each test
 * builds one or more App instances. Passing an earlier App's Data to a new one restarts the reader
 * on the same saved folder, which is how the restore, offline and spoiled cases are set up.
 * Service.Edit changes release.json only until its using block ends, so each start sees just its
 * own edit.
 */
using System.IO;
using UnityEngine;
using Xunit;

[Collection("app")]
public class AccountTests
{
    readonly Service service;
    public AccountTests(Service service) { this.service = service; }

    [Fact]
    public void VersionCheckAtStartBlocksBooksByResponseCode()
    {
        using (var app = new App(service))
        {
            // A start on the unedited release.json must show none of the three block panels.
            Assert.False(app.Shown("BlockRemoteVbooksPanel") || app.Shown("BlockAllVbooksPanel") || app.Shown("BlockInvalidDevicePanel"));
            Assert.Equal("Version 1.0.0", app.Text("AppVersion"));
        }

        // Each case is the text to find in release.json, its replacement, and the panel that edit
        // must raise. The third case replaces the "Windows", entry by nothing.
        var cases = new[] { ("\"1.0.0\", \"minimum\"", "\"2.0.0\", \"minimum\"", "BlockRemoteVbooksPanel"), ("\"minimum\": \"0.9.0\"", "\"minimum\": \"1.5.0\"", "BlockAllVbooksPanel"), ("\"Windows\",", "", "BlockInvalidDevicePanel") };
        foreach (var (from, to, panel) in cases)
        {
            // Nested usings dispose the App first and then undo the edit, so the next case starts
            // from the unedited file.
            using (service.Edit("release.json", json => json.Replace(from, to)))
            using (var app = new App(service))
            {
                Assert.True(app.Shown(panel), panel);
                Assert.NotEqual("", app.Text("VersionMessage"));
                app.LogIn();
                Assert.False(app.Shown("RemoteNavigation"));
                // Local books stay reachable only under the remote block. For BlockAllVbooksPanel
                // the expected value is true, so LocalNavigation must be hidden. For
                // BlockRemoteVbooksPanel it is false, so LocalNavigation must be shown.
                Assert.Equal(panel != "BlockRemoteVbooksPanel", !app.Shown("LocalNavigation"));
            }
        }
    }

    [Fact]
    public void OfflineStartUsesTheLastCodeReceived()
    {
        string data;
        // The raised minimum holds only for this first, online start, and its data folder keeps
        // what that start received.
        using (service.Edit("release.json", json => json.Replace("\"minimum\": \"0.9.0\"", "\"minimum\": \"1.5.0\"")))
        using (var app = new App(service)) data = app.Data;

        // The file is already restored here and the start has no connection, so the block can only
        // come from what the first start saved in the shared folder.
        using var offline = new App(service, data: data, offline: true);
        Assert.True(offline.Shown("BlockAllVbooksPanel"));
        Assert.True(offline.Scene.Api.shouldHideLocalPaginationForVersion);
    }

    [Fact]
    public void LoginListsTheUsersBooksAndCreatesTheEncryptedStore()
    {
        using var app = new App(service);
        app.LogIn();

        Assert.False(app.Shown("LoginPanel"));
        // The default account's remote list opens on page 1 of 2.
        Assert.Equal("1/2", app.Text("RemotePage"));
        Assert.Equal("Alice's Adventures in Wonderland", app.Text("RemoteBookButton/Title"));
        Assert.True(File.Exists(Path.Combine(app.Persistent, "anti_doto.dot")));
        // The user id is kept encrypted in PlayerPrefs and decrypts to the default account's id,
        // 7.
        Assert.Equal("7", PlayerPrefsUtility.GetAndDecryptStringFromBase64(app.Scene.Api.USERIDkey));
        // The password field is emptied after a successful login.
        Assert.Equal("", app.Get<TMPro.TMP_InputField>("PasswordField").text);
    }

    [Fact]
    public void LoginRefusesEmptyFieldsBadEmailsAndWrongPasswords()
    {
        using var app = new App(service);
        // Clicking login with nothing typed must be refused with the empty-fields message.
        app.Do("click LibraryButton");
        app.Do("click LoginButton");
        Assert.Equal("Username and password cannot be empty.", app.Text("LoginMessage"));

        // reader@localhost must fail the email check and give the invalid-address message.
        app.Do("type EmailField reader@localhost");
        app.Do("type PasswordField reader123");
        app.Do("click LoginButton");
        Assert.Equal("Please enter a valid email address.", app.Text("LoginMessage"));

        app.Do("type EmailField reader@example.com");
        app.Do("type PasswordField wrong");
        // The wrong password is sent with submit instead of the button. The answer comes from the
        // service, so the test waits for the message with Until rather than reading it at once.
        app.Do("submit PasswordField");
        app.Until(() => app.Text("LoginMessage") == "Wrong email or password.");
        Assert.True(app.Shown("LoginPanel"));
        Assert.False(GenericUtilities.isLoggedIn);
        // After the refused answer the login button must take clicks again.
        Assert.True(app.Get<UnityEngine.UI.Button>("LoginButton").IsInteractable());
    }

    [Fact]
    public void RememberedSessionIsRestoredWhenTheLibraryOpensAndEndsWhenTheTokenIsRefused()
    {
        string data;
        using (var app = new App(service))
        {
            // With remember set, LogIn clicks RememberMeToggle before logging in, so the session
            // is kept in this data folder for the next starts.
            app.LogIn(remember: true);
            data = app.Data;
        }

        using (var again = new App(service, data: data))
        {
            // The remembered session is not applied at start, only when the library is opened.
            Assert.False(again.Shown("FileBrowserPanel"));
            again.Do("click LibraryButton");
            again.Until(() => again.Shown("RemoteBookButton"));
            Assert.True(GenericUtilities.isLoggedIn);
            Assert.Equal("reader@example.com", again.Get<TMPro.TMP_InputField>("EmailField").text);
            Assert.True(again.Get<UnityEngine.UI.Toggle>("RememberMeToggle").isOn);
            again.Do("click LogoutButton");
            again.Until(() => again.Shown("LoginPanel"));
        }

        using (var refused = new App(service, data: data))
        {
            refused.Do("click LibraryButton");
            // After the logout in the previous start, opening the library on the same data ends
            // with the expiry message and the login panel instead of the book list.
            refused.Until(() => refused.Text("LoginMessage") == "Session expired: please log in again.");
            Assert.True(refused.Shown("LoginPanel"));
            Assert.False(GenericUtilities.isLoggedIn);
        }

        // A remembered login whose saved token is empty, or whose saved id is not a number, opens
        // the library at the login panel.
        foreach (var (userId, token) in new[] { ("7", ""), ("seven", "token") })
        {
            using var spoiled = new App(service, data: data);
            // Remember-me is set on again in each round, because the click at the end of the
            // previous round turned it off in the shared folder.
            PlayerPrefsUtility.SaveToggleValue(spoiled.Scene.Api.REMEMBERMEkey, true);
            PlayerPrefsUtility.SaveAndEncryptStringToBase64(spoiled.Scene.Api.USERIDkey, userId);
            PlayerPrefsUtility.SaveAndEncryptStringToBase64(spoiled.Scene.Api.AUTHTOKENkey, token);
            spoiled.Do("click LibraryButton");
            Assert.True(spoiled.Shown("FileBrowserPanel") && spoiled.Shown("LoginPanel"), userId);
            // This click turns remember-me off. The forgotten start below expects the toggle still
            // off and the library open at the login panel.
            spoiled.Do("click RememberMeToggle");
        }

        using (var forgotten = new App(service, data: data))
        {
            forgotten.Do("click LibraryButton");
            Assert.True(forgotten.Shown("LoginPanel"));
            Assert.False(forgotten.Get<UnityEngine.UI.Toggle>("RememberMeToggle").isOn);
        }
    }

    [Fact]
    public void LogoutShowsTheLoginAndDropsTheToken()
    {
        using var app = new App(service);
        app.LogIn();
        // The token is read before logout, which empties it in memory, so it can still be sent to
        // the service afterwards.
        var token = app.Scene.Api.loginDataSO.loginData.authToken;

        app.Do("click LogoutButton");
        app.Until(() => app.Shown("LoginPanel"));

        Assert.False(GenericUtilities.isLoggedIn);
        Assert.False(PlayerPrefs.HasKey(app.Scene.Api.AUTHTOKENkey));
        Assert.Equal("", app.Scene.Api.loginDataSO.loginData.authToken);
        // Posts the old token for user 7 straight to the validation URL, to check that the service
        // no longer accepts it.
        var check = UnityEngine.Networking.UnityWebRequest.Post(app.Scene.Api.tokenValidationUrl, Form(token));
        var op = check.SendWebRequest();
        app.Until(() => op.isDone);
        // The service's answer for the dropped token must contain the code "002". Until waits for
        // the request to finish first.
        Assert.Contains("\"002\"", check.downloadHandler.text);

        // The store's user row follows the next user who logs in on this device.
        app.LogIn(email: "second@example.com", password: "second123");
        // The second account has id 8, so the store now reports that user instead of 7.
        Assert.Equal(8, DatabaseManager.GetUserId());
    }

    /// <summary>
    /// userId is fixed at 7, the id the default account decrypts to in the login test.
    /// </summary>
    static UnityEngine.Networking.WWWForm Form(string token)
    {
        var form = new UnityEngine.Networking.WWWForm();
        form.AddField("userId", 7);
        form.AddField("authToken", token);
        return form;
    }
}
