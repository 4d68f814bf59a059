/*
 * Turns continuous movement and teleportation on or off together. It skips any reference left
 * unassigned and writes enabled only when the value would change.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Movement;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;


public class VRMovementController : MonoBehaviour
{
    public ContinuousMoveProvider continuousMove;
    public TeleportationArea teleportationArea;


    public void SetMovementEnabled(bool isEnabled)
    {
        // The two checks are independent, so a missing move provider does not stop teleportation
        // from being toggled.
        if (continuousMove != null && continuousMove.enabled != isEnabled)
        {
            continuousMove.enabled = isEnabled;
        }
        

        if (teleportationArea != null && teleportationArea.enabled != isEnabled)
        {
            teleportationArea.enabled = isEnabled;
        }
    }
}
