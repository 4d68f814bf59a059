/*
 * Shows timed messages on TextMeshPro labels through one scene instance that registers itself in
 * Awake, and the static calls do nothing until it exists. Each label has at most one running
 * coroutine in the dictionary. That coroutine sets the text and color, waits duration seconds,
 * clears the text, hides the optional background and then removes its own entry.
 */
using System.Collections;
using System.Collections.Generic;

using TMPro;

using UnityEngine;

public static class MyDebug
{
    public static void Log(object message)
    {
    }
    public static void LogWarning(object message)
    {
    }
    public static void LogError(object message)
    {
    }
}

public class UnityLogger : MonoBehaviour
{
    static UnityLogger me;

    public const int MAX_ACTIVE_MESSAGES = 50;
    public float duration = 5f;
    private Dictionary<TMP_Text, Coroutine> activeCoroutines = new Dictionary<TMP_Text, Coroutine>();

    private void Awake()
    {
        me = this;
    }

    public static void Log(string message)
    {
        MyDebug.Log(message);
    }

    public static void TestWarning(TMP_Text textToChange, string message, Color color, bool visualizeToUser)
    {
        MyDebug.LogWarning("TEST log da cancellare:" + message);
        if (visualizeToUser)
        {
            LogWithTimer(textToChange, message, color);
        }
    }

    public static void LogWithTimer(TMP_Text textToChange, string message, Color color, GameObject background = null)
    {
        if (me == null) return;

        // The cap is checked before the label's old timer is stopped, so with 50 labels active
        // even a new message for a label that is already active is refused.
        if (me.activeCoroutines.Count >= MAX_ACTIVE_MESSAGES)
        {
            MyDebug.LogWarning($"Troppi messaggi attivi, ignorando: {message}");
            return;
        }

        // Stopping the earlier coroutine restarts the countdown, so the previous timer cannot wipe
        // the new message early.
        me.StopAndClearCoroutine(textToChange);

        //attiva background
        if(background != null)
                background.SetActive(!string.IsNullOrEmpty(message));

        Coroutine newCoroutine = me.StartCoroutine(me.LogWithTimerCo(textToChange, message, color, background));
        me.activeCoroutines[textToChange] = newCoroutine;
    }
    private IEnumerator LogWithTimerCo(TMP_Text textToChange, string message, Color color, GameObject background)
    {
        textToChange.text = message;
        textToChange.color = color;

        yield return new WaitForSeconds(duration);

        // The label may have been destroyed during the wait, so it is checked before it is
        // cleared.
        if (textToChange != null)
        {
            textToChange.text = string.Empty;
        }

        //disattiva background
        if (background != null)
            background.SetActive(false);

        // A replaced coroutine is stopped before it reaches this line, so it never removes the
        // entry of the coroutine that replaced it.
        activeCoroutines.Remove(textToChange);
    }

    private void StopAndClearCoroutine(TMP_Text textToChange)
    {
        if (activeCoroutines.TryGetValue(textToChange, out Coroutine existingCoroutine))
        {
            StopCoroutine(existingCoroutine);
            activeCoroutines.Remove(textToChange);
        }
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
