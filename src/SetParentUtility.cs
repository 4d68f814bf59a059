/*
 * Moves an assigned object under an assigned parent on demand, and only logs a warning if either
 * one is unset.
 */
using UnityEngine;

public class SetParentUtility : MonoBehaviour
{
    public GameObject objectToReparent;
    public Transform newParent;

    public void SetParent()
    {
        if (objectToReparent != null && newParent != null)
        {
            // The one-argument SetParent keeps the object's world position.
            objectToReparent.transform.SetParent(newParent);
        }
        else
        {
            MyDebug.LogWarning("Oggetto o nuovo parent non assegnati.");
        }
    }
}
