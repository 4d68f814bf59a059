/*
 * Checks that settings changed in the settings panel take effect at once, are saved, and are
 * loaded again when a new App starts on the same data folder. The first App's Data path is
 * captured inside a using block and handed to a second App, so each save and reload crosses a full
 * restart. An unreadable settingsPC.json and the reset buttons are checked against defaults such
 * as a volume of 0.8.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.Samples.StarterAssets;
using Xunit;

[Collection("app")]
public class SettingsTests
{
    readonly Service service;
    public SettingsTests(Service service) { this.service = service; }

    [Fact]
    public void SettingsAreAppliedSavedAndLoadedAtTheNextStart()
    {
        string data;
        using (var app = new App(service))
        {
            // Data is read while the first App is alive so the second one can start from the same
            // saved files.
            data = app.Data;
            app.Do("click SettingsButton");
            // Settings open on the audio tab.
            Assert.True(app.Shown("AudioTab") && !app.Shown("GraphicsTab"));
            app.Do("click MusicVolumeButton");
            // Slider changes reach the music source before any save.
            app.Do("slide MusicVolume/Slider 0.3");
            Assert.Equal(0.3f, app.Get<AudioSource>("MusicSource").volume, 3);
            app.Do("click SaveAudioButton");
            app.Until(() => app.Text("AudioSaveMessage") == "Settings saved successfully.");

            app.Do("click GraphicsTabButton");
            app.Do("click CanvasDimmingButton");
            // The third canvas-dimming slider stays off until the first one is set. A value of 102
            // on the first gives a dim alpha of 102/255 = 0.4.
            Assert.False(app.Get<Slider>("CanvasDimming/SliderRow#3/Slider").interactable);
            app.Do("slide CanvasDimming/SliderRow#1/Slider 102");
            Assert.True(app.Get<Slider>("CanvasDimming/SliderRow#3/Slider").interactable);
            Assert.Equal(0.4f, app.Get<Image>("DimPanel").color.a, 3);
            app.Do("click SaveGraphicsButton");

            app.Do("click TextTabButton");
            app.Do("click FontButton");
            app.Do("select Dropdown#1 OpenDyslexic SDF");
            app.Do("click BackgroundButton");
            // ColorImageButton#2 maps to listOfColorsForRandomCanvas[1]; the button suffix is one
            // higher than the list index.
            app.Do("click ColorImageButton#2");
            Assert.Equal(app.Scene.Appearance.listOfColorsForRandomCanvas[1], app.Get<Image>("Background").color);
            app.Do("click SaveTextButton");

            app.Do("click InputTabButton");
            // Preset 2 swaps the active map to PlayerLocomotion1 and makes reset available.
            app.Do("click PresetButton#2");
            Assert.True(app.Scene.Input.inputActions.PlayerLocomotion1.enabled && !app.Scene.Input.inputActions.PlayerLocomotion.enabled);
            Assert.True(app.Get<Button>("ResetPresetButton").interactable);
            app.Do("click SavePresetButton");
            app.Until(() => app.Text("PresetSaveMessage") == "Settings saved successfully.");
        }

        // The restarted App must show every saved value, including the alternative preset.
        // Resetting it brings back PlayerLocomotion.
        using var again = new App(service, data: data);
        Assert.Equal(0.3f, again.Get<AudioSource>("MusicSource").volume, 3);
        Assert.Equal(0.4f, again.Get<Image>("DimPanel").color.a, 3);
        Assert.Equal("OpenDyslexic SDF", again.Get<TMP_Text>("VbookText").font.name);
        Assert.Equal(again.Scene.Appearance.listOfColorsForRandomCanvas[1], again.Get<Image>("Background").color);
        Assert.True(again.Scene.Input.isAlternativeInputPresetActive && again.Scene.Input.inputActions.PlayerRotation1.enabled);
        again.Do("click SettingsButton");
        again.Do("click InputTabButton");
        again.Do("click ResetPresetButton");
        Assert.True(again.Scene.Input.inputActions.PlayerLocomotion.enabled && !again.Scene.Input.inputActions.PlayerLocomotion1.enabled);
    }

    [Fact]
    public void PresetDescriptionsListTheBindingsOfTheActionsFile()
    {
        using var app = new App(service);
        app.Do("click SettingsButton");
        app.Do("click InputTabButton");
        // The second preset's description names its map in bold and lists each device's bindings
        // in colour, without the first preset's map.
        var description = app.Text("PresetButton#2/DescriptionText");
        Assert.Contains("<b>PlayerLocomotion1</b>", description);
        Assert.Contains("<color=yellow>Keyboard:</color> Up Arrow, Left Arrow, Down Arrow, Right Arrow", description);
        Assert.Contains("<color=green>Gamepad:</color> Left Stick", description);
        Assert.DoesNotContain("PlayerLocomotion</b>", description);
    }

    [Fact]
    public void VrPresetsSetEachControllerAndAreKeptWithTheirValues()
    {
        string data;
        using (var app = new App(service, "vr"))
        {
            data = app.Data;
            var right = app.Get<ControllerInputActionManager>("Right Controller");
            var left = app.Get<ControllerInputActionManager>("Left Controller");
            var turn = app.Get<CustomContinuousTurnProvider>("Turn");
            // By default the right hand moves smoothly, the left hand teleports and strafing is
            // on.
            Assert.True(right.smoothMotionEnabled && left.teleportEnabled && app.Get<DynamicMoveProvider>("Move").enableStrafe);
            Assert.Equal(app.Find("Left Controller/Teleport Interactor Stick").GetComponent<UnityEngine.XR.Interaction.Toolkit.Interactors.XRRayInteractor>(), left.m_TeleportInteractor);

            app.Do("click SettingsButton");
            app.Do("click InputTabButton");
            // Smooth vertical turn goes to the right hand. Preset 2 swaps the hands, moves
            // teleport to the right controller's button interactor and turns strafe off.
            app.Do("click SmoothVerticalTurnToggle");
            Assert.True(turn.enableVerticalTurnRight && !turn.enableVerticalTurnLeft);
            app.Do("click PresetButton#2");
            Assert.True(right.teleportEnabled && !right.smoothMotionEnabled && left.smoothMotionEnabled && !app.Get<DynamicMoveProvider>("Move").enableStrafe);
            Assert.Equal(app.Find("Right Controller/Teleport Interactor Button").GetComponent<UnityEngine.XR.Interaction.Toolkit.Interactors.XRRayInteractor>(), right.m_TeleportInteractor);
            Assert.True(!turn.enableVerticalTurnRight && turn.enableVerticalTurnLeft);

            // The inverted toggle of preset 2 swaps the hands back, and its description then
            // starts with the left hand.
            app.Do("click InvertedToggle#2");
            Assert.True(left.teleportEnabled && right.smoothMotionEnabled && turn.enableVerticalTurnRight);
            Assert.StartsWith("Left hand: teleport with the button", app.Text("VRPresetBlock#2/DescriptionText"));
            // The first VR value slider sets the horizontal turn speed.
            app.Do("slide VRInputValues/SliderRow#1/Slider 120");
            Assert.Equal(120, turn.turnHorizontalSpeed);
            app.Do("click SaveVRPresetButton");
            app.Until(() => app.Text("VRPresetSaveMessage") == "Settings saved successfully.");
            app.Do("click SaveVRValuesButton");
            app.Until(() => app.Text("VRValuesSaveMessage") == "Settings saved successfully.");
        }

        // After the restart, the inverted preset and the turn speed are back. Resetting restores
        // left-hand teleport with smooth vertical turn off and disables the reset button.
        using var again = new App(service, "vr", data: data);
        Assert.True(again.Get<ControllerInputActionManager>("Left Controller").teleportEnabled);
        Assert.True(again.Get<CustomContinuousTurnProvider>("Turn").enableVerticalTurnRight);
        Assert.Equal(120, again.Get<CustomContinuousTurnProvider>("Turn").turnHorizontalSpeed);
        again.Do("click SettingsButton");
        again.Do("click InputTabButton");
        Assert.True(again.Get<Toggle>("InvertedToggle#2").isOn);
        again.Do("click ResetVRPresetButton");
        Assert.True(again.Get<ControllerInputActionManager>("Left Controller").teleportEnabled && !again.Get<Toggle>("SmoothVerticalTurnToggle").isOn);
        Assert.False(again.Get<Button>("ResetVRPresetButton").interactable);
    }

    [Fact]
    public void UnreadableSettingsFileIsReplacedByTheDefaults()
    {
        // A new temp data folder holds only a broken settingsPC.json under "persistent", the
        // folder app.Persistent reads.
        var data = Directory.CreateTempSubdirectory("vbook").FullName;
        Directory.CreateDirectory(Path.Combine(data, "persistent"));
        File.WriteAllText(Path.Combine(data, "persistent", "settingsPC.json"), "{ not json");

        using var app = new App(service, data: data);
        // The App falls back to the default music volume of 0.8 and rewrites the file as settings
        // JSON that parses.
        Assert.Equal(0.8f, app.Get<AudioSource>("MusicSource").volume, 3);
        Assert.NotNull(JsonUtility.FromJson<SaverLoaderSettings.SettingsData>(File.ReadAllText(Path.Combine(app.Persistent, "settingsPC.json"))));
    }

    [Fact]
    public void ResetButtonsReturnToTheDefaultsAndStayOffThere()
    {
        using var app = new App(service);
        app.Do("click SettingsButton");
        app.Do("click TextTabButton");
        app.Do("click BackgroundButton");
        // Reset stays off while the background is the default. It turns on after a colour is
        // picked, and off again after reset or after choosing auto background.
        Assert.False(app.Get<Button>("ResetBackgroundButton").interactable);
        app.Do("click ColorImageButton#1");
        Assert.True(app.Get<Button>("ResetBackgroundButton").interactable);
        app.Do("click ResetBackgroundButton");
        Assert.False(app.Get<Button>("ResetBackgroundButton").interactable);
        app.Do("click AutoBackgroundButton");
        Assert.False(app.Get<Button>("ResetBackgroundButton").interactable);

        app.Do("click AudioTabButton");
        app.Do("click AudiobookVolumeButton");
        app.Do("slide AudiobookVolume/Slider 0.5");
        // The audiobook reset returns the volume to 0.8 and disables itself. The slider still
        // works afterwards.
        Assert.True(app.Get<Button>("AudiobookVolume/ResetButton").interactable);
        app.Do("click AudiobookVolume/ResetButton");
        Assert.Equal((0.8f, false), (app.Get<AudioSource>("AudiobookSource").volume, app.Get<Button>("AudiobookVolume/ResetButton").interactable));
        app.Do("slide AudiobookVolume/Slider 0.5");
        Assert.Equal(0.5f, app.Get<AudioSource>("AudiobookSource").volume, 3);
    }
}
