/*
 * Checks how the player moves and turns in the desktop, VR and mobile setups. The App is driven
 * with button clicks and simulated stick input, and time is advanced with Host.Run before
 * transforms and component states are read. One VR test reuses ReadingTests.Open to load a book,
 * so that movement can be checked against each scene's avatarMovement flag.
 */
using UnityEngine;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Movement;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;
using Xunit;

[Collection("app")]
public class MovementTests
{
    readonly Service service;
    public MovementTests(Service service) { this.service = service; }

    [Fact]
    public void MovementTurnsOffAndOnAndRepositionHoldsItBack()
    {
        using var app = new App(service);
        var actions = app.Scene.Input.inputActions;
        app.Do("click MoveButton");
        // MoveButton toggles the PlayerLocomotion action map: off on the first click, on again on
        // the second.
        Assert.False(actions.PlayerLocomotion.enabled);
        app.Do("click MoveButton");
        Assert.True(actions.PlayerLocomotion.enabled);

        var player = app.Find("Player").transform;
        player.position = new Vector3(3, 0, -4);
        player.rotation = Quaternion.Euler(0, 90, 0);
        // Repositioning puts the player back at the origin with yaw 0. It also switches locomotion
        // off for a short time before it returns by itself.
        app.Do("click RepositionButton");
        Assert.Equal(Vector3.zero, player.position);
        Assert.Equal(0f, player.rotation.eulerAngles.y, 3);
        Assert.False(actions.PlayerLocomotion.enabled);
        app.Until(() => actions.PlayerLocomotion.enabled, 2);

        player.position = new Vector3(2, 1.5f, 2);
        // From (2, 1.5, 2) the player is turned to yaw 270.
        app.Do("click FaceTextButton");
        Assert.Equal(270f, player.rotation.eulerAngles.y, 1);
    }

    [Fact]
    public void VrTurnsTiltAndStepTheCameraOnlyForEnabledHands()
    {
        using var app = new App(service, "vr");
        var camera = app.Find("VRCamera").transform;
        var pose = app.Get<TrackedPoseDriver>("VRCamera");
        var snap = app.Get<CustomSnapTurnProvider>("SnapTurn");
        Assert.Equal(app.Get<Camera>("VRCamera"), app.Get<Canvas>("WorldCanvas").worldCamera);

        // Holding the left stick sideways turns the XR Origin horizontally.
        app.Do("stick left 1 0");
        app.Host.Run(0.2);
        Assert.NotEqual(0f, app.Find("XR Origin").transform.rotation.eulerAngles.y);
        app.Do("stick left 0 0");
        app.Do("click SettingsButton");
        app.Do("click InputTabButton");
        // With smooth vertical turn enabled, only the right stick tilts the camera: the left stick
        // leaves pitch at 0. The right stick pitches the camera and disables the TrackedPoseDriver
        // until the stick is released.
        app.Do("click SmoothVerticalTurnToggle");
        app.Do("stick left 0 1");
        app.Host.Run(0.1);
        Assert.Equal(0f, camera.rotation.eulerAngles.x, 3);
        app.Do("stick left 0 0");
        app.Do("stick right 0 1");
        app.Host.Run(0.2);
        Assert.True(camera.rotation.eulerAngles.x > 1 && !pose.enabled);
        app.Do("stick right 0 0");
        Assert.True(pose.enabled);

        app.Do("click SmoothVerticalTurnToggle");
        camera.rotation = Quaternion.identity;
        // Snap vertical turn steps pitch by 30 degrees and keeps the pose driver off while the
        // step is in progress. The opposite stick brings pitch back and re-enables it.
        app.Do("click SnapVerticalTurnToggle");
        app.Do("stick right 0 1");
        app.Host.Run(0.1);
        Assert.Equal(30f, camera.rotation.eulerAngles.x, 2);
        Assert.True(snap.isSnapVerticalTurnInProgress && !pose.enabled);
        app.Do("stick right 0 0");
        app.Do("stick right 0 -1");
        // eulerAngles.x lies in [0, 360), so a pitch just under zero is mapped by (x + 180) % 360
        // - 180 before comparing with 0. For example, 359.99 becomes -0.01.
        Assert.Equal(0f, (camera.rotation.eulerAngles.x + 180) % 360 - 180, 2);
        Assert.True(!snap.isSnapVerticalTurnInProgress && pose.enabled);
    }

    [Fact]
    public void VrMovementFollowsTheScene()
    {
        using var app = new App(service, "vr");
        ReadingTests.Open(app);
        // Scene 1 has avatarMovement false, so continuous move and the teleport floor both stay
        // off until scene 2, which sets it true.
        Assert.False(app.Get<ContinuousMoveProvider>("Move").enabled || app.Get<TeleportationArea>("Floor").enabled);
        app.Do("click NextSceneButton");
        app.Until(() => app.Get<ContinuousMoveProvider>("Move").enabled && app.Get<TeleportationArea>("Floor").enabled);
    }

    [Fact]
    public void MobilePresetsSwapTheVirtualJoysticks()
    {
        using var app = new App(service, "mobile");
        var move = app.Find("UI_Virtual_Joystick_Move").transform;
        Assert.Equal(app.Find("LeftJoystickSpot").transform.position, move.position);
        app.Do("click SettingsButton");
        app.Do("click InputTabButton");
        // The second preset moves the move joystick to the right spot and the look joystick to the
        // left one.
        app.Do("click PresetButton#2");
        Assert.Equal(app.Find("RightJoystickSpot").transform.position, move.position);
        Assert.Equal(app.Find("LeftJoystickSpot").transform.position, app.Find("UI_Virtual_Joystick_Look").transform.position);
    }
}
