/*
 * Holds one VR input preset entry: its index, description and inverted flag, with the UI elements
 * that show them. It forwards any change to its InputSettingsVR owner, which must be assigned
 * before the handlers run.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VRPresetBlock : MonoBehaviour
{
    [HideInInspector]
    public InputSettingsVR inputSettingsVR;

    [HideInInspector]
    public bool isInverted;

    [HideInInspector]
    public string presetDescription;

    [HideInInspector]
    public int indexPreset = -1;

    public TMP_Text buttonVRPresetText;
    public Toggle toggleInverted;
    public TMP_Text descriptionText;
    public ScrollRect descriptionScrollrect;
    public Outline buttonOutline;

    public void ToggleIsInverted()
    {
        // The flag is read from the toggle before ChangePreset, so the owner sees the new
        // inversion state.
        isInverted = toggleInverted.isOn;

        ChangePreset();
    }

    public void ChangePreset()
    {
        inputSettingsVR.ChangePreset(this);
    }
}
