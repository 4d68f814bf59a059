// Stand-in for the XR Interaction Toolkit and its starter-assets sample: locomotion providers,
// interactors and input readers that keep the state the scripts set. No device is read: an input
// reader returns its manual value.
using System;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion
{
    public enum LocomotionState { Idle, Preparing, Moving, Ended }

    /// <summary>A yaw turn of the rig, in degrees.</summary>
    public class XRBodyYawRotation
    {
        public float angleDelta { get; set; }
    }

    public abstract class LocomotionProvider : MonoBehaviour
    {
        public LocomotionState locomotionState { get; private set; }

        protected bool TryStartLocomotionImmediately()
        {
            // Always succeeds, where the toolkit's locomotion mediator can refuse or delay the
            // start.
            locomotionState = LocomotionState.Moving;
            return true;
        }

        protected bool TryEndLocomotion()
        {
            if (locomotionState != LocomotionState.Moving) return false;
            locomotionState = LocomotionState.Idle;
            return true;
        }

        /// <summary>Turns the rig (the root of this provider) at once.</summary>
        protected bool TryQueueTransformation(XRBodyYawRotation transformation)
        {
            if (locomotionState != LocomotionState.Moving) return false;
            // The turn is applied to the root at once, about the root's own origin, where the
            // toolkit queues it for the body transformer to apply later.
            transform.root.Rotate(0, transformation.angleDelta, 0);
            return true;
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Movement
{
    public class ContinuousMoveProvider : LocomotionProvider
    {
        public bool enableStrafe = true;
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation
{
    public class TeleportationArea : MonoBehaviour { }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    public class XRRayInteractor : MonoBehaviour { }
}

namespace UnityEngine.XR.Interaction.Toolkit.Inputs
{
    public enum Cardinal { Up, Down, Left, Right }

    public static class CardinalUtility
    {
        public static Cardinal GetNearestCardinal(Vector2 value) =>
            Math.Abs(value.x) > Math.Abs(value.y) ? (value.x > 0 ? Cardinal.Right : Cardinal.Left) : (value.y >= 0 ? Cardinal.Up : Cardinal.Down);
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Inputs.Readers
{
    [Serializable]
    public class XRInputValueReader<TValue> where TValue : struct
    {
        public string name;
        public TValue manualValue;
        public bool directActionEnabled;

        public XRInputValueReader() { }
        public XRInputValueReader(string name) { this.name = name; }

        public TValue ReadValue() => manualValue;
        public void EnableDirectActionIfModeUsed() => directActionEnabled = true;
        public void DisableDirectActionIfModeUsed() => directActionEnabled = false;
    }

    public static class XRInputReaderUtility
    {
        public static void SetInputProperty<T>(ref T property, T value, Behaviour behavior) => property = value;
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Samples.StarterAssets
{
    public class DynamicMoveProvider : Locomotion.Movement.ContinuousMoveProvider { }

    /// <summary>Per-controller locomotion switches and the teleport interactor and action in use.</summary>
    public class ControllerInputActionManager : MonoBehaviour
    {
        public bool canTurnAndSmoothMoveBothEnabled, teleportEnabled, canSnapTurnIfSmoothTurnDisabled, smoothMotionEnabled, smoothTurnEnabled;
        public bool m_NearFarEnableTeleportDuringNearInteraction;
        public XRRayInteractor m_TeleportInteractor;
        public InputActionReference m_TeleportMode;
    }
}
