/*
 * Spins the object around its Y axis while isRotating is set.
 */
using UnityEngine;

public class SphereRotator : MonoBehaviour
{
    public float rotationSpeed = 1f;

    [HideInInspector] public bool isRotating;

    private void Update()
    {
        if (isRotating)
        {
            // The speed is in degrees per second, so a value of 1 turns 60 degrees per minute.
            transform.Rotate(0, rotationSpeed * Time.deltaTime, 0);
        }
    }

    public void ResetRotation()
    {
        isRotating = false;
        // This resets the world rotation, not only the spin added here.
        transform.rotation = Quaternion.identity;
    }

}
