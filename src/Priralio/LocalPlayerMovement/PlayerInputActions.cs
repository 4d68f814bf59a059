using System.IO;
using UnityEngine.InputSystem;

namespace Priralio.LocalPlayerMovement
{
    /// <summary>
    /// The player's input actions, read from PlayerInputActions.inputactions (built into the assembly).
    /// Each action map is reached by its name, as the generated input class offers them.
    /// </summary>
    public class PlayerInputActions
    {
        public InputActionAsset asset { get; }

        public PlayerInputActions()
        {
            using (var reader = new StreamReader(typeof(PlayerInputActions).Assembly.GetManifestResourceStream("PlayerInputActions.inputactions")))
            {
                asset = InputActionAsset.FromJson(reader.ReadToEnd());
            }
        }

        public InputActionMap PlayerLocomotion => asset.FindActionMap("PlayerLocomotion", true);
        public InputActionMap PlayerLocomotion1 => asset.FindActionMap("PlayerLocomotion1", true);
        public InputActionMap PlayerRotation => asset.FindActionMap("PlayerRotation", true);
        public InputActionMap PlayerRotation1 => asset.FindActionMap("PlayerRotation1", true);
    }
}
