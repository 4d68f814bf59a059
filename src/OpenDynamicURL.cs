/*
 * Opens https links in the system browser, either at once through Open or after a yes/no
 * confirmation through OpenURLByPanel. Both reject empty or non-https URLs. When the device
 * reports no network, they show errorMsg in errorLogText through a timed log and stop.
 * OpenURLByPanel needs a message set first with SetMessage.
 */
using TMPro;
using UnityEngine;

public class OpenDynamicURL : MonoBehaviour
{
    public MessagePanel yesNoMsgPanel;
    public string errorMsg = "No internet connection available.";
    public TMP_Text errorLogText;
    /// <summary>
    /// Confirmation text for OpenURLByPanel; while empty, that call is refused.
    /// </summary>
    private string message = string.Empty;
    
    [SerializeField]
    private UIAppearanceDataSO uIAppearanceDataSO;
    
    public void Open(string url)
    {
        if (string.IsNullOrEmpty(url) || !url.StartsWith("https://"))
        {
            MyDebug.LogError("URL non valido o non sicuro. Apertura annullata.");
            return;
        }
        // uIAppearanceDataSO must be assigned, since its error colour is read whenever
        // errorLogText is set here.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (errorLogText != null)
            {
                UnityLogger.LogWithTimer(errorLogText, errorMsg, uIAppearanceDataSO.errorLogTextColor);
            }
            else
            {
                MyDebug.LogError(gameObject.name + ": errorLogText can't be null in: OpenDynamicURL");
            }
            
            return; // Interrompi l'esecuzione se non c'è connessione
        }
        // Clears the text only if it still shows this component's own offline message, leaving any
        // other message in place.
        if (errorLogText != null && errorLogText.text.Equals(errorMsg))
        {
            errorLogText.text = string.Empty;
        }
        
        Application.OpenURL(url);
    }

    public void SetErrorLogText(TMP_Text errorLogText)
    {
        this.errorLogText = errorLogText;
    }

    public void SetMessage(string msg)
    {
        message = msg;
    }

    public void OpenURLByPanel(string url)
    {
        if (string.IsNullOrEmpty(message))
        {
            MyDebug.LogError("Messaggio non impostato. Apertura annullata.");
            return;
        }

        if (string.IsNullOrEmpty(url) || !url.StartsWith("https://"))
        {
            MyDebug.LogError("URL non valido o non sicuro. Apertura annullata.");
            // A rejected URL also drops the pending message, so SetMessage must be called again
            // before retrying; the offline path below keeps it.
            message = string.Empty;
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (errorLogText != null)
            {
                UnityLogger.LogWithTimer(errorLogText, errorMsg, uIAppearanceDataSO.errorLogTextColor);
            }
            else
            {
                MyDebug.LogError(gameObject.name + ": errorLogText can't be null in: OpenDynamicURL");
            }
            return; // Interrompi l'esecuzione se non c'è connessione
        }

        if (errorLogText != null && errorLogText.text.Equals(errorMsg))
        {
            errorLogText.text = string.Empty;
        }

        // The URL opens and the message is cleared only if the panel invokes this callback; url is
        // captured by the lambda.
        yesNoMsgPanel.Show(
            message,
            () =>
            {
                Application.OpenURL(url);
                message = string.Empty;
            });
    }
}
