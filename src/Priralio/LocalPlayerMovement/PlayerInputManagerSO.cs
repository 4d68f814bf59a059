/*
 * Builds the player's input actions when the asset is enabled, starts on the default preset, and
 * lets callers switch locomotion and rotation between the two presets separately. Each toggle
 * disables the other preset's map before enabling its own, and records the choice in one shared
 * flag that other components read to know which locomotion map is live. The single-map Enable and
 * Disable helpers let callers pause or resume one map without touching the preset choice.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Priralio.LocalPlayerMovement
{
    /// <summary>
    /// Holds the player's input actions and switches between the two presets: the default preset uses
    /// PlayerLocomotion and PlayerRotation, the alternative one PlayerLocomotion1 and PlayerRotation1.
    /// Only the maps of the active preset are enabled.
    /// </summary>
    [CreateAssetMenu(fileName = "PlayerInputManagerSO", menuName = "Input/PlayerInputManagerSO")]
    public class PlayerInputManagerSO : ScriptableObject
    {
        /// <summary>
        /// One map name per preset, in preset order; InputSettings shows their bindings.
        /// </summary>
        public List<string> movementMaps = new List<string> { "PlayerLocomotion", "PlayerLocomotion1" };
        public List<string> rotationMaps = new List<string> { "PlayerRotation", "PlayerRotation1" };

        /// <summary>
        /// Written by both toggle methods, so it holds whichever preset was passed last;
        /// PlayerMovement reads it to choose the locomotion map it pauses and restores.
        /// </summary>
        [HideInInspector] public bool isAlternativeInputPresetActive;

        public PlayerInputActions inputActions;

        private void OnEnable()
        {
            // Each enable builds a new PlayerInputActions with its own asset, so map objects taken
            // from an earlier instance no longer belong to inputActions.
            inputActions = new PlayerInputActions();
            TogglePlayerLocomotionActions(false);
            TogglePlayerRotationActions(false);
        }

        public void TogglePlayerLocomotionActions(bool useAlternativePreset)
        {
            isAlternativeInputPresetActive = useAlternativePreset;
            if (useAlternativePreset)
            {
                DisablePlayerLocomotionActions();
                EnablePlayerLocomotion1Actions();
            }
            else
            {
                DisablePlayerLocomotion1Actions();
                EnablePlayerLocomotionActions();
            }
        }

        public void TogglePlayerRotationActions(bool useAlternativePreset)
        {
            isAlternativeInputPresetActive = useAlternativePreset;
            if (useAlternativePreset)
            {
                DisablePlayerRotationActions();
                EnablePlayerRotation1Actions();
            }
            else
            {
                DisablePlayerRotation1Actions();
                EnablePlayerRotationActions();
            }
        }

        /// <summary>
        /// These helpers change one map only and leave isAlternativeInputPresetActive as it is.
        /// </summary>
        public void EnablePlayerLocomotionActions() => inputActions.PlayerLocomotion.Enable();
        public void DisablePlayerLocomotionActions() => inputActions.PlayerLocomotion.Disable();
        public void EnablePlayerLocomotion1Actions() => inputActions.PlayerLocomotion1.Enable();
        public void DisablePlayerLocomotion1Actions() => inputActions.PlayerLocomotion1.Disable();
        public void EnablePlayerRotationActions() => inputActions.PlayerRotation.Enable();
        public void DisablePlayerRotationActions() => inputActions.PlayerRotation.Disable();
        public void EnablePlayerRotation1Actions() => inputActions.PlayerRotation1.Enable();
        public void DisablePlayerRotation1Actions() => inputActions.PlayerRotation1.Disable();
    }
}
