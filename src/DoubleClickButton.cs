using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Needs a Button on the same GameObject; Start reads it with GetComponent.
/// </summary>
public class DoubleClickButton : MonoBehaviour
{
    [SerializeField]
    private UnityEvent onDoubleClick;          // Evento da richiamare al doppio click

    [SerializeField]
    private float doubleClickThreshold = 0.2f; // Finestra temporale in secondi
    private Button button;                     // Riferimento al componente Button
    private float lastClickTime = 0f;          // Timestamp dell'ultimo click

    private void Start()
    {
        button = GetComponent<Button>();

        // Aggiungi il listener al click del pulsante
        button.onClick.AddListener(OnSingleClick);
    }

    /// <summary>
    /// The timestamp is updated after every click, so three fast clicks fire the double-click event
    /// twice.
    /// </summary>
    private void OnSingleClick()
    {
        // Se l'ultimo click è avvenuto entro la soglia, allora è un "doppio click"
        if ((Time.time - lastClickTime) <= doubleClickThreshold)
        {
            OnDoubleClick();
        }
        // Altrimenti è il primo click: aggiorniamo il timestamp e aspettiamo un possibile secondo click
        lastClickTime = Time.time;
    }

    private void OnDoubleClick()
    {
        // Invoca l'evento se collegato
        onDoubleClick?.Invoke();
    }

}
