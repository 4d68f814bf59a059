/*
 * A shareable event asset that keeps a list of listener components and calls every registered one
 * when raised. Each Raise overload forwards its payload to the listener's OnRaiseEvent of the same
 * parameter type. Listeners add themselves when enabled and remove themselves when disabled.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[CreateAssetMenu(menuName = "Event/GameEvent")]

public class GameEvent : ScriptableObject
{
    public List<GameEventListener> listeners = new List<GameEventListener>();

    public void RegisterListener(GameEventListener newListener)
    {
        // The Contains check keeps a listener from being added twice, which would make it respond
        // twice per raise.
        if(!listeners.Contains(newListener))
        {
            listeners.Add(newListener);
        }
    }

    public void UnRegisterListener(GameEventListener listenerToRemove)
    {
        // Removing a listener that is not in the list does nothing.
        if (listeners.Contains(listenerToRemove))
        {
            listeners.Remove(listenerToRemove);
        }
    }

    //in questo modo riproduciamo gli eventi in ordine inverso con il decremento, dato che gli eventi vengono cancellati con finestre gia chiuse la i perdeva di riferimento e non riusciva a chiudere tutto semplicemnte cosi fucntiona 
    public void Raise()
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnRaiseEvent();
    }

    public void Raise(string myString)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnRaiseEvent(myString);
    }

    public void Raise(bool myBool)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnRaiseEvent(myBool);
    }

    public void Raise(float myFloat)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnRaiseEvent(myFloat);
    }

    public void Raise(TMP_InputField.ContentType myInputfieldContentType)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnRaiseEvent(myInputfieldContentType);
    }

    public void Raise(TypeOfWorldSpaceState typeOfWorldSpaceState)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnRaiseEvent(typeOfWorldSpaceState);
    }

    /// <summary>
    /// Catch-all for other payloads. Overload resolution still prefers a closer match, so Raise(5)
    /// goes to the float overload and a string goes to the string overload.
    /// </summary>
    public void Raise(object myObj)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnRaiseEvent(myObj);
    }
}
