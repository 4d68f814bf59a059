/*
 * A component that subscribes to one GameEvent asset while it is enabled and turns each raise into
 * a call to a UnityEvent set up in the Inspector. It has a separate response per payload type, so
 * a raise fires only the response whose parameter type matches the overload used.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameEventListener : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before the component is enabled, since OnEnable and OnDisable use it
    /// without a null check.
    /// </summary>
    [SerializeField] private GameEvent _eventToListen;
    [SerializeField] private UnityEvent _response;
    [SerializeField] private MyUnityEventString _responseString;
    [SerializeField] private MyUnityEventBool _responseBool;
    [SerializeField] private MyUnityEventFloat _responseFloat;
    [SerializeField] private MyUnityEventInputContentType _responseInputContentType;
    [SerializeField] private MyUnityEventWorldSpaceState _responseWorldSpaceState;
    [SerializeField] private MyUnityEventObjState _responseObj;

    private void OnEnable()
    {
        _eventToListen.RegisterListener(this);
    }

    private void OnDisable()
    {
        // Unregistering on disable stops disabled or destroyed objects from receiving raises. A
        // response that disables this object during a raise removes it from the list mid-loop.
        _eventToListen.UnRegisterListener(this);
    }

    internal void OnRaiseEvent()
    {
        if (_response != null) _response.Invoke();
    }
    internal void OnRaiseEvent(string myString)
    {
        if (_responseString != null) _responseString.Invoke(myString);
    }

    internal void OnRaiseEvent(bool myBool)
    {
        if (_responseBool != null) _responseBool.Invoke(myBool);
    }
    internal void OnRaiseEvent(float myFloat)
    {
        if (_responseFloat != null) _responseFloat.Invoke(myFloat);
    }

    internal void OnRaiseEvent(TMPro.TMP_InputField.ContentType myInputContentType)
    {
        if (_responseInputContentType != null) _responseInputContentType.Invoke(myInputContentType);
    }

    internal void OnRaiseEvent(TypeOfWorldSpaceState typeOfWorldSpaceState)
    {
        if (_responseWorldSpaceState != null) _responseWorldSpaceState.Invoke(typeOfWorldSpaceState);
    }
    internal void OnRaiseEvent(object myObj)
    {
        if (_responseObj != null) _responseObj.Invoke(myObj);
    }
}
/// <summary>
/// Concrete [Serializable] subclasses of the generic UnityEvent let Unity serialize these fields
/// and show them in the Inspector.
/// </summary>
[System.Serializable] public class MyUnityEventString : UnityEvent<string> { }

[System.Serializable] public class MyUnityEventBool : UnityEvent<bool> { }
[System.Serializable] public class MyUnityEventFloat : UnityEvent<float> { }

[System.Serializable] public class MyUnityEventInputContentType : UnityEvent<TMPro.TMP_InputField.ContentType> { }
[System.Serializable]
public class MyUnityEventWorldSpaceState : UnityEvent<TypeOfWorldSpaceState> { }

[System.Serializable] public class MyUnityEventObjState : UnityEvent<object> { }
