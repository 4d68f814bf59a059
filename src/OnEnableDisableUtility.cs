using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Calls the events set in the Inspector each time the object is enabled or disabled.
/// </summary>
public class OnEnableDisableUtility : MonoBehaviour
{
    [SerializeField]
    private UnityEvent methodsToCallOnEnable;
    [SerializeField]
    protected UnityEvent methodsToCallOnDisable;

    private void OnEnable()// posso solo usare la comunicazione con i manager per lanciare un metodo
    {
        if (methodsToCallOnEnable != null)
        {
            methodsToCallOnEnable.Invoke();
        }
    }
    
    private void OnDisable()// posso solo usare la comunicazione con i manager per lanciare un metodo
    {
        if (methodsToCallOnDisable != null)
        {
            methodsToCallOnDisable.Invoke();
        }
    }
}
