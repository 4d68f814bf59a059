/*
 * Passes the smooth and snap vertical-turn toggles to the shared InputSettingsVR. Each handler
 * copies its toggle state into the matching user flag. When a preset is selected, it marks the
 * vertical-turn status as changed and applies that preset again.
 */
using UnityEngine;
using UnityEngine.UI;

public class VRVerticalTurnBlock : MonoBehaviour
{
    [HideInInspector]
    public InputSettingsVR inputSettingsVR;

    public Toggle toggleSmoothVerticalTurn;
    public Toggle toggleSnapVerticalTurn;

    public void ToggleSmoothVerticalTurn()
    {        
        // When the toggle already matches the stored flag, nothing happens, so matching events do
        // not apply the preset again.
        if (inputSettingsVR.isSmoothVerticalTurnEnabledByUser != toggleSmoothVerticalTurn.isOn)
        {
            inputSettingsVR.isSmoothVerticalTurnEnabledByUser = toggleSmoothVerticalTurn.isOn;

            // With no preset selected, only the flag is stored and no preset is applied.
            if (inputSettingsVR.currentVRPresetBlock != null)
            {
                inputSettingsVR.isVerticalTurnStatusChanged = true;
                inputSettingsVR.ChangePreset(inputSettingsVR.currentVRPresetBlock);
            }
        }
    }

    public void ToggleSnapVerticalTurn()
    {       
        if (inputSettingsVR.isSnapVerticalTurnEnabledByUser != toggleSnapVerticalTurn.isOn)
        {
            inputSettingsVR.isSnapVerticalTurnEnabledByUser = toggleSnapVerticalTurn.isOn;

            if (inputSettingsVR.currentVRPresetBlock != null)
            {
                // The changed flag is set before ChangePreset is called, so the owner can tell
                // this call apart from a normal preset switch.
                inputSettingsVR.isVerticalTurnStatusChanged = true;
                inputSettingsVR.ChangePreset(inputSettingsVR.currentVRPresetBlock);
            }
        }
    }
}
