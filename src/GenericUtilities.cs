using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using File = System.IO.File;

public class GenericUtilities : MonoBehaviour
{    
    public static bool isLoggedIn = false;
    public static bool isAppClosing = false;

    private GenericUtilities me;

    void Awake()
    {
        me = this;
    }

    // SE I BOTTONI VENGONO ATTIVATI SENZA INTERAZIONE DELL'UTENTE VERIFICA QUESTO METODO
    public static bool AreAllChildrenInactive(Transform container)
    {
        // Uses activeInHierarchy, so a child that is only active in itself but has an inactive
        // parent counts as inactive.
        foreach (Transform child in container)
        {
            if (child.gameObject.activeInHierarchy)
            {
                return false; // Trova un figlio attivo
            }
        }
        return true; // Nessun figlio attivo trovato
    }

    /// <summary>
    /// /comunico l’inserimento del testo nel input field (dato solo se il tasto invio è premuto)
    /// </summary>
    /// <param name="inputField"></param>
    /// <param name="submitCallBack"></param>
    public static void OnSubmitInputFieldTMP(TMP_InputField inputField, UnityEvent<string> submitCallBack)
    {       
        // Each call adds a new listener, so calling it twice sends every submit twice.
        inputField.onSubmit.AddListener((text) =>
        {
            if (!inputField.wasCanceled && submitCallBack != null)
            {
                // Sends the field's current text, not the text passed to the listener.
                submitCallBack.Invoke(inputField.text); // Solo se non è stato cancellato
            }            
        });
    }

    #region DA USARE IN ONCLICK PER ATTIVARE O DISATTIVARE OGGETTI

    public void ToogleObject(GameObject obj)
    {
        // Toggles from activeInHierarchy, so an object hidden only by an inactive parent is turned
        // on itself.
        obj.SetActive(!obj.activeInHierarchy);
    }

    public void ActivateObject(GameObject obj)
    {
        if (!obj.activeInHierarchy)
        {
            obj.SetActive(true);
        }
    }

    public void DeactivateObject(GameObject obj)
    {
        if (obj.activeInHierarchy)
        {
            obj.SetActive(false);
        }
    }

    #endregion
    
    /// <summary>
    /// Prende in input il LayoutGroup in cui è attivato ed aggiorna il lo stato di visibilità dei figli
    /// </summary>
    public static void RefreshLayoutGroup(LayoutGroup layoutGroup)
    {
        // Forces the layout to be computed now instead of at the end of the frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.GetComponent<RectTransform>());
    }
    
    /// <summary>
    /// Sposta la posizione Z dell'oggetto target a quella specificata
    /// </summary>
    /// <param name="transformToMove"></param>
    /// <param name="targetZ"></param>
    public static void SetZPosition(Transform transformToMove, float targetZ)
    {
        // Sposta il canvas in avanti lungo l'asse Z (relativo alla videocamera)
        transformToMove.localPosition = new Vector3(transformToMove.localPosition.x, transformToMove.localPosition.y, targetZ); 
    }
    
    /// <summary>
    /// Restituisce un valore valido o un valore di default se il valore non è valido
    /// </summary>
    /// <param name="valueFromFile"></param>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static float GetValidOrDefault(object valueFromFile, float min, float max, float defaultValue)
    {
        // Accepts only float, int, double and parsable strings; anything else, or a value outside
        // min to max inclusive, gives the default.
        float value = defaultValue; // Default se nessuna conversione valida

        // Conversione da vari tipi a float
        if (valueFromFile is float floatValue)
        {
            value = floatValue;
        }
        else if (valueFromFile is int intValue)
        {
            value = intValue;
        }
        else if (valueFromFile is double doubleValue)
        {
            // Doubles beyond float range become infinity and then fail the range check.
            value = (float)doubleValue; // Riduzione da double a float
        }
        else if (valueFromFile is string stringValue && float.TryParse(stringValue, out var parsedValue))
        {
            value = parsedValue; // Conversione da stringa valida
        }
        else
        {
            return defaultValue; // Tipo non valido, usa default
        }

        // Verifica se il valore è nell'intervallo valido
        return value >= min && value <= max ? value : defaultValue; // Usa default se non valido
    }
}
