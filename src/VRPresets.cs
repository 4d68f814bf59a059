/*
 * Serializable inspector data for VR locomotion presets. Each VRPresets entry holds one
 * VRPresetPerController per hand, and an inverted preset block applies the right-hand settings to
 * the left controller and the reverse. VrActionsAndInteractorsPerController supplies the teleport
 * actions and ray interactors that a hand's settings choose between.
 */
using System;
using TMPro;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

[System.Serializable]
public class VrActionsAndInteractorsPerController
{
    public InputActionReference teleportMode;
    public InputActionReference teleportButton;
    public UnityEngine.XR.Interaction.Toolkit.Interactors.XRRayInteractor teleportInteractorButton;
    public UnityEngine.XR.Interaction.Toolkit.Interactors.XRRayInteractor teleportInteractorStick;
}
[System.Serializable]public class VRPresetPerController
{
    public bool canTurnAndSmoothMoveBothEnabled;
    public bool teleportEnabled;
    public bool canSnapTurnIfSmoothTurnDisable;
    public bool enableVerticalSnapTurn;
    /// <summary>
    /// Read only when teleportEnabled is true: true picks teleportButton with
    /// teleportInteractorButton, false picks teleportMode with teleportInteractorStick.
    /// </summary>
    public bool isTeleportWithButton;
    public bool smoothMoveEnable;
    public bool smoothTurnEnable;
    public bool smoothVerticalTurnEnable;
    public bool nearFarTeleportEnable;
}

/// <summary>
/// Preset VR selezionabile dall'utente, con le impostazioni di locomozione per ciascun controller.
/// </summary>
[System.Serializable] public class VRPresets
{
    /// <summary>
    /// Shown as the preset description, with the words Right and Left swapped when the preset is
    /// inverted.
    /// </summary>
    [TextArea]public string namePreset;
    
    public bool enableStrifeMovement;
    public VRPresetPerController vrPresetRight;
    public VRPresetPerController vrPreserLeft;
}
