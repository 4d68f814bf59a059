/*
 * Serializable bundle of a target label, a message and a color, matching the first three arguments
 * of UnityLogger.LogWithTimer.
 */
using System;

using TMPro;

using UnityEngine;

[Serializable]
public class TextWithTimer
{
    public TMP_Text textToChange;
    public string message;
    public Color color;

    public TextWithTimer(TMP_Text textToChange, string message, Color color)
    {
        this.textToChange = textToChange;
        this.message = message;
        this.color = color;
    }
}
