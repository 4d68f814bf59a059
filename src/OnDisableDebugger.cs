/*
 * Logs a warning with the object name and stack trace on each disable.
 */
using UnityEngine;

public class OnDisableDebugger : MonoBehaviour
{
    void OnDisable()
    {
        Debug.LogWarning("[OnDisableDebugger] '" + gameObject.name + "' è stato disabilitato!\nStackTrace:\n" + System.Environment.StackTrace, this);
    }
}
