using UnityEngine;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR.Interaction.Toolkit.Inputs;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

/// <summary>
/// Smooth locomotion: the horizontal thumbstick axis turns the rig, and the vertical axis, when
/// enabled per hand, tilts the camera directly while head tracking is paused.
/// </summary>
public class CustomContinuousTurnProvider : LocomotionProvider
{    
    [HideInInspector]
    public bool isSmoothVerticalTurnInProgress = false;

    [HideInInspector]
    public bool isSmoothHorizontalTurnInProgress = false;

    [HideInInspector]
    public bool enableVerticalTurnRight = false;

    [HideInInspector]
    public bool enableVerticalTurnLeft = false;

    [SerializeField] private CustomSnapTurnProvider customSnapTurnProvider;

    [SerializeField] private Transform cameraT;
    [SerializeField] private TrackedPoseDriver trackedPoseDriver;
    /// <summary>
    /// Pitch limit in degrees each way from level; the camera is held within -80..80.
    /// </summary>
    public float maxVerticalAngle = 80f;    
    
    /// <summary>
    /// Minimum |y| stick value needed before a vertical tilt starts, which filters out stick drift.
    /// </summary>
    public float verticalTurnThreshold = 0.2f;
    
    /// <summary>
    /// The number of degrees/second clockwise to rotate when turning clockwise.
    /// </summary>
    [Tooltip("The number of degrees/second clockwise to rotate when turning clockwise.")]
    public float turnHorizontalSpeed = 60f;

    /// <summary>
    /// The number of degrees/second upward or downward to rotate when turning up or down the camera.
    /// </summary>
    [Tooltip("The number of degrees/second upward or downward to rotate when turning up or down the camera.")]
    public float turnVerticalSpeed = 60f;

    /// <summary>
    /// Reads input data from the left hand controller. Input Action must be a Value action type (Vector 2).
    /// </summary>
    [SerializeField]
    [Tooltip("Reads input data from the left hand controller. Input Action must be a Value action type (Vector 2).")]
    XRInputValueReader<Vector2> m_LeftHandTurnInput = new XRInputValueReader<Vector2>("Left Hand Turn");

    /// <summary>
    /// Reads input data from the left hand controller. Input Action must be a Value action type (Vector 2).
    /// </summary>
    public XRInputValueReader<Vector2> leftHandTurnInput
    {
        get => m_LeftHandTurnInput;
        set => XRInputReaderUtility.SetInputProperty(ref m_LeftHandTurnInput, value, this);
    }    

    /// <summary>
    /// Reads input data from the right hand controller. Input Action must be a Value action type (Vector 2).
    /// </summary>
    [SerializeField]
    [Tooltip("Reads input data from the right hand controller. Input Action must be a Value action type (Vector 2).")]
    XRInputValueReader<Vector2> m_RightHandTurnInput = new XRInputValueReader<Vector2>("Right Hand Turn");

    /// <summary>
    /// Reads input data from the right hand controller. Input Action must be a Value action type (Vector 2).
    /// </summary>
    public XRInputValueReader<Vector2> rightHandTurnInput
    {
        get => m_RightHandTurnInput;
        set => XRInputReaderUtility.SetInputProperty(ref m_RightHandTurnInput, value, this);
    }

    /// <summary>
    /// Gets the transformation pipeline that converts the input device position to an XR rig yaw rotation.
    /// </summary>
    public XRBodyYawRotation transformation { get; set; } = new XRBodyYawRotation();   

    public void SetSmoothHorizontalTurnSpeed(float speed)
    {
        turnHorizontalSpeed = speed;
    }

    public void SetSmoothVerticalTurnSpeed(float speed)
    {
        turnVerticalSpeed = speed;
    }

    /// <inheritdoc />
    protected void OnEnable()
    {
        m_LeftHandTurnInput.EnableDirectActionIfModeUsed();
        m_RightHandTurnInput.EnableDirectActionIfModeUsed();
    }

    /// <inheritdoc />
    protected void OnDisable()
    {
        m_LeftHandTurnInput.DisableDirectActionIfModeUsed();
        m_RightHandTurnInput.DisableDirectActionIfModeUsed();
    }

    /// <inheritdoc />
    protected void Update()
    {
        // Reset every frame so locomotion ends on any frame in which no turn was queued.
        m_IsTurningXROrigin = false;
        var input = ReadInput();

        var turnAmount = GetTurnAmount(input);
        TurnRig(turnAmount);

        if (!m_IsTurningXROrigin)
        {
            TryEndLocomotion();
        }

        // Solo se non sta avvenendo una rotazione snap verticale allora posso effettuare quella smooth
        if (!customSnapTurnProvider.isSnapVerticalTurnInProgress)
        {
            // Set before MoveCamera, which clears it again on frames with no input.
            isSmoothVerticalTurnInProgress = true;

            var inputForVerticalTurn = ReadInputForVerticalTurnPurpose();
            MoveCamera(inputForVerticalTurn);
        }
    }

    private bool m_IsTurningXROrigin;

    private Vector2 ReadInput()
    {
        var leftHandValue = m_LeftHandTurnInput.ReadValue();
        var rightHandValue = m_RightHandTurnInput.ReadValue();

        // Any nonzero x passes the whole vector, y included; the cardinal check in GetTurnAmount
        // then discards stick pushes that are mostly vertical.
        Vector2 leftInput = Mathf.Abs(leftHandValue.x) > 0.0f ? leftHandValue : Vector2.zero; 
        Vector2 rightInput = Mathf.Abs(rightHandValue.x) > 0.0f ? rightHandValue : Vector2.zero;

        // Both hands add together, so opposite pushes cancel out.
        return leftInput + rightInput;
    }

    private Vector2 ReadInputForVerticalTurnPurpose()
    {
        var leftHandValue = m_LeftHandTurnInput.ReadValue();
        var rightHandValue = m_RightHandTurnInput.ReadValue();

        Vector2 leftInput = enableVerticalTurnLeft && Mathf.Abs(leftHandValue.y) > verticalTurnThreshold ? leftHandValue : Vector2.zero;
        Vector2 rightInput = enableVerticalTurnRight && Mathf.Abs(rightHandValue.y) > verticalTurnThreshold ? rightHandValue : Vector2.zero;

        return leftInput + rightInput;
    }

    /// <summary>
    /// Calculates the turn amount from an input value, which depends on this provider's active <see cref="Cardinal"/>.
    /// </summary>
    /// <param name="input">The input from a joystick or thumbstick axes.</param>
    /// <returns>Returns the turn amount in degrees.</returns>
    protected virtual float GetTurnAmount(Vector2 input)
    {
        if (input == Vector2.zero)
            return 0f;

        var cardinal = CardinalUtility.GetNearestCardinal(input);
        switch (cardinal)
        {
            case Cardinal.Right:
            case Cardinal.Left:
                // Magnitude times direction, for example full stick at 60 deg/s and 1/60 s per
                // frame gives 1 degree this frame.
                return input.magnitude * Mathf.Sign(input.x) * turnHorizontalSpeed * Time.deltaTime;
            default:
                return 0f;
        }
    }
    
    protected virtual void MoveCamera(Vector2 input)
    {
        // When tilting is not in use, head tracking is restored so the camera follows the headset
        // again.
        if ((!enableVerticalTurnRight && !enableVerticalTurnLeft) || (input == Vector2.zero))
        {
            if (!trackedPoseDriver.enabled)
                trackedPoseDriver.enabled = true;

            isSmoothVerticalTurnInProgress = false;

            return;
        }

        if (Mathf.Abs(input.y) > verticalTurnThreshold) // Inizia la rotazione solo se c'è input verticale
        {
            if (!isSmoothVerticalTurnInProgress)
            {
                isSmoothVerticalTurnInProgress = true;
            }

            // The tracked pose driver would overwrite the rotation set by hand each frame, so it
            // is disabled for as long as the tilt lasts.
            if (trackedPoseDriver.enabled)
                trackedPoseDriver.enabled = false;

            // The left hand takes priority when both are enabled and both sticks pass the threshold.
            if (enableVerticalTurnLeft && Mathf.Abs(m_LeftHandTurnInput.ReadValue().y) > verticalTurnThreshold)
                ApplyVerticalRotation(m_LeftHandTurnInput.ReadValue());
            else if (enableVerticalTurnRight && Mathf.Abs(m_RightHandTurnInput.ReadValue().y) > verticalTurnThreshold)
                ApplyVerticalRotation(m_RightHandTurnInput.ReadValue());                        
        }
        else
        {
            if (!trackedPoseDriver.enabled)
                trackedPoseDriver.enabled = true;

            if (isSmoothVerticalTurnInProgress)
                isSmoothVerticalTurnInProgress = false;
        }
    }

    // Applica la rotazione verticale
    protected virtual void ApplyVerticalRotation(Vector2 input)
    {
        float turnAmount = 0.0f;
        // Only Up and Down change the pitch; a stick pushed more sideways than vertically leaves
        // turnAmount at 0.
        var cardinal = CardinalUtility.GetNearestCardinal(input);

        switch (cardinal)
        {
            case Cardinal.Up:
                turnAmount = input.y * turnVerticalSpeed * Time.deltaTime;
                break;
            case Cardinal.Down:
                turnAmount = input.y * turnVerticalSpeed * Time.deltaTime;
                break;
        }
        
        // Prendi l'angolo attuale di pitch
        float currentPitch = cameraT.rotation.eulerAngles.x;

        // Aggiusta il valore se è oltre 180 gradi
        if (currentPitch > 180f)
        {
            currentPitch -= 360f;
        }

        // Calcola il nuovo pitch
        float newPitch = currentPitch + turnAmount;

        // Clamp del pitch per mantenere entro il limite
        newPitch = Mathf.Clamp(newPitch, -maxVerticalAngle, maxVerticalAngle);

        // Roll is forced to 0, and yaw is kept from the current rotation.
        cameraT.rotation = Quaternion.Euler(newPitch, cameraT.rotation.eulerAngles.y, 0f);
    }

    

    /// <summary>
    /// Turns the rig.
    /// </summary>
    /// <param name="turnAmount">The turn amount, in degrees per frame.</param>
    protected void TurnRig(float turnAmount)
    {
        // Approximately treats float noise as no input and ends the turn flag.
        if (Mathf.Approximately(turnAmount, 0f))
        {
            isSmoothHorizontalTurnInProgress = false;
            return;
        }


        if (!isSmoothHorizontalTurnInProgress)
        {
            isSmoothHorizontalTurnInProgress = true;
        }

        // If the locomotion system does not grant the Moving state, for example because another
        // provider holds it, nothing is queued this frame.
        TryStartLocomotionImmediately();
        if (locomotionState != LocomotionState.Moving)
        {
            isSmoothHorizontalTurnInProgress = false;
            return;
        }

        m_IsTurningXROrigin = true;

        // The angle is applied through the XR Origin's queue, not by rotating the transform
        // directly.
        transformation.angleDelta = turnAmount;
        TryQueueTransformation(transformation);
    }
}
