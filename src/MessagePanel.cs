/*
 * Shows a yes/no confirmation panel. Show sets the text, stores an optional callback and activates
 * the panel, and either button hides it again.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MessagePanel : MonoBehaviour
{
    public TMP_Text messageText;

    public Button yesButton;
    public Button noButton;
    public UnityEvent yesEvent;
    // Azione runtime opzionale
    private Action runtimeYesAction;

    private void Awake()
    {
        yesButton.onClick.AddListener(OnYes);
        noButton.onClick.AddListener(OnNo);
    }

    public void Show(string message, Action onYes = null)
    {
        if (message.Equals(string.Empty))
        {
            MyDebug.LogError(gameObject.name + " : the message of MessagePanel can't be empty");
            return;
        }
        messageText.text = message;
        // Overwritten on every Show, so calling Show without a callback clears one left from an
        // earlier call.
        runtimeYesAction = onYes;
        gameObject.SetActive(true);
    }

    private void OnYes()
    {
        gameObject.SetActive(false);

        // The callback from Show takes priority; yesEvent runs only when no callback was given.
        if (runtimeYesAction != null)
        {
            runtimeYesAction();
        }
        else
        {
            yesEvent?.Invoke();
        }
    }

    private void OnNo()
    {
        gameObject.SetActive(false);
    }
}
