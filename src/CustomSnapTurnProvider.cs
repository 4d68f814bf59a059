using UnityEngine;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

/// <summary>
/// Vertical snap turn: a push of the thumbstick up or down, on a hand for which it is enabled, steps the
/// camera pitch by a fixed angle. While the camera is pitched head tracking is paused; stepping back to
/// level hands the camera to the headset again. The next step needs the stick back in the centre.
/// </summary>
public class CustomSnapTurnProvider : LocomotionProvider
{
    [HideInInspector]
    public bool isSnapVerticalTurnInProgress = false;

    [HideInInspector]
    public bool enableVerticalSnapTurnRight = false;

    [HideInInspector]
    public bool enableVerticalSnapTurnLeft = false;

    [SerializeField] private Transform cameraT;
    [SerializeField] private TrackedPoseDriver trackedPoseDriver;

    /// <summary>
    /// Degrees of pitch for each step, held within -maxVerticalAngle..maxVerticalAngle.
    /// </summary>
    public float verticalSnapTurnAmount = 30f;
    public float maxVerticalAngle = 80f;
    public float verticalSnapTurnThreshold = 0.5f;

    [SerializeField]
    XRInputValueReader<Vector2> m_LeftHandSnapTurnInput = new XRInputValueReader<Vector2>("Left Hand Snap Turn");

    [SerializeField]
    XRInputValueReader<Vector2> m_RightHandSnapTurnInput = new XRInputValueReader<Vector2>("Right Hand Snap Turn");

    private bool isStickReleased = true;

    protected void Update()
    {
        float leftY = enableVerticalSnapTurnLeft ? m_LeftHandSnapTurnInput.ReadValue().y : 0f;
        float rightY = enableVerticalSnapTurnRight ? m_RightHandSnapTurnInput.ReadValue().y : 0f;
        // The left hand wins when both sticks are pushed.
        float inputY = Mathf.Abs(leftY) > verticalSnapTurnThreshold ? leftY : rightY;

        if (Mathf.Abs(inputY) <= verticalSnapTurnThreshold)
        {
            isStickReleased = true;
            return;
        }

        if (!isStickReleased)
            return;

        isStickReleased = false;

        float currentPitch = cameraT.rotation.eulerAngles.x;
        if (currentPitch > 180f)
        {
            currentPitch -= 360f;
        }

        float newPitch = Mathf.Clamp(currentPitch + Mathf.Sign(inputY) * verticalSnapTurnAmount, -maxVerticalAngle, maxVerticalAngle);

        isSnapVerticalTurnInProgress = Mathf.Abs(newPitch) > 0.01f;
        trackedPoseDriver.enabled = !isSnapVerticalTurnInProgress;

        cameraT.rotation = Quaternion.Euler(newPitch, cameraT.rotation.eulerAngles.y, 0f);
    }
}
