/*
 * Checks whether this build and target device may use vbooks, then shows or hides the blocking
 * panels. Start clears the shared pagination flags and runs the check. Online, it posts the device
 * and build version and reads a response code. Offline, or after a failed request, it reuses the
 * last code saved in PlayerPrefs. CheckAppVersionCondition turns the code into panel states,
 * pagination flags and a version-text colour, then saves the code for the next offline start.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;
using Toggle = UnityEngine.UI.Toggle;

public class AppVersionValidationController : MonoBehaviour
{
    [SerializeField] private FileManagersDataSO fileManagersDataSO;
    [SerializeField] private APIDataSO apidataSO;
    [SerializeField] private UIAppearanceDataSO uiAppearanceDataSO;
    [SerializeField] private GameObject blockRemoteVbooksForVersionPanel;
    [SerializeField] private GameObject blockAllVbooksForVersionPanel;
    [SerializeField] private GameObject blockAllVbooksForInvalidDevice;
    /// <summary>
    /// Its enum name is sent as the "device" form field.
    /// </summary>
    public TargetDevice device;
    [SerializeField] private TMP_Text versionText;
    [SerializeField] private TMP_Text logText;
    private WWWForm _form;
    private AppVersionValidationModel _appVersionValidationModel;
    private UnityWebRequest _request;
    /// <summary>
    /// Set while a request is in flight so repeated calls do not start a second coroutine; the
    /// coroutine clears it when the response has been handled.
    /// </summary>
    private bool isApiCalled = false;

    private void Start()
    {
        // The flags live on the shared APIDataSO asset and outlive this component, so they are
        // cleared before each check. Otherwise a block left over from an earlier check could hide
        // pagination even though the new code does not block.
        apidataSO.shouldHideLocalPaginationForVersion = false;
        apidataSO.shouldHideRemotePaginationForVersion = false;
        AppVersionValidation();
    }

    public void AppVersionValidation()
    {
        // The offline path neither reads nor sets isApiCalled, so it can run while an online
        // request is still pending.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // Internet non disponibile: controlliamo il valore salvato in PlayerPrefs
            CheckAppVersionConditionOffLine();
            return;
        }

        if (isApiCalled)
            return;

        isApiCalled = true;
        StartCoroutine(SendAppVersionValidationApiCall());
    }

    /// <summary>
    /// Metodo per controllare la condizione salvata in PlayerPrefs (modalità offline).
    /// </summary>
    private void CheckAppVersionConditionOffLine()
    {
        // If nothing has been saved yet, the default is the encoded "000". It matches none of
        // "021", "022" or "010", so the else branch leaves the app unblocked.
        string responseCode = PlayerPrefsUtility.GetAndDecryptStringFromBase64(
            apidataSO.APPVERSIONCODEkey,
            Base64Utility.EncryptToBase64("000")
        );
        CheckAppVersionCondition(responseCode);
    }

    /// <summary>
    /// Metodo per inviare la chiamata API per validare la versione dell'app.
    /// </summary>
    private System.Collections.IEnumerator SendAppVersionValidationApiCall()
    {
        _form = new WWWForm();
        _form.AddField("device", device.ToString());
        _form.AddField("buildVersion", Application.version);

        // Reusing the _request field lets RetrieveModelFromJSON read the response body without it
        // being passed in.
        using (_request = UnityWebRequest.Post(apidataSO.appVersionUrl, _form))
        {
            yield return _request.SendWebRequest();

            // A transport or HTTP failure shows the error and then applies the last saved code, so
            // a block saved earlier still applies without a reply.
            if (_request.result != UnityWebRequest.Result.Success)
            {
                MyDebug.Log(_request.error);
                UnityLogger.LogWithTimer(logText, _request.error,
                    uiAppearanceDataSO.errorLogTextColor, null);

                // Fallback automatico sulla modalità offline
                CheckAppVersionConditionOffLine();
            }
            else
            {
                // The order matters: parse first, show any server message, then apply the code
                // from the parsed model.
                RetrieveModelFromJSON();
                SetErrorMessage();
                CheckAppVersionCondition(_appVersionValidationModel.responseCode);
            }

            isApiCalled = false;
        }
    }

    /// <summary>
    /// Metodo per deserializzare la risposta JSON in un oggetto AppVersionValidationModel.
    /// </summary>
    private void RetrieveModelFromJSON()
    {
        _appVersionValidationModel =
            JsonUtility.FromJson<AppVersionValidationModel>(_request.downloadHandler.text);
    }

    private void SetErrorMessage()
    {
        if (!_appVersionValidationModel.message.Equals(string.Empty))
        {
            UnityLogger.LogWithTimer(logText, _appVersionValidationModel.message,
                uiAppearanceDataSO.errorLogTextColor, null);
        }
    }

    /// <summary>
    /// Metodo per gestire lo stato di visualizzazione dei pannelli in base al responseCode.
    /// </summary>
    private void CheckAppVersionCondition(string responseCode)
    {
        // "021" blocks only remote vbooks, so only the remote pagination flag is set and the text
        // gets the warning colour.
        if (string.Compare(responseCode, "021") == 0)
        {
            // Blocco i vbook remoti
            if (!blockRemoteVbooksForVersionPanel.activeSelf)
            {
                blockRemoteVbooksForVersionPanel.SetActive(true);
            }

            if (!apidataSO.shouldHideRemotePaginationForVersion)
            {
                apidataSO.shouldHideRemotePaginationForVersion = true;
            }

            versionText.color = uiAppearanceDataSO.warningLogTextColor;
        }
        else if (string.Compare(responseCode, "022") == 0)
        {
            // Blocco tutti i vbook locali e remoti
            if (!blockAllVbooksForVersionPanel.activeSelf)
            {
                blockAllVbooksForVersionPanel.SetActive(true);
            }

            if (!apidataSO.shouldHideRemotePaginationForVersion)
            {
                apidataSO.shouldHideRemotePaginationForVersion = true;
            }

            if (!apidataSO.shouldHideLocalPaginationForVersion)
            {
                apidataSO.shouldHideLocalPaginationForVersion = true;
            }

            versionText.color = uiAppearanceDataSO.errorLogTextColor;
        }
        else if (string.Compare(responseCode, "010") == 0)
        {
            // Device non permesso, blocco tutto
            if (!blockAllVbooksForInvalidDevice.activeSelf)
            {
                blockAllVbooksForInvalidDevice.SetActive(true);
            }

            if (!apidataSO.shouldHideRemotePaginationForVersion)
            {
                apidataSO.shouldHideRemotePaginationForVersion = true;
            }

            if (!apidataSO.shouldHideLocalPaginationForVersion)
            {
                apidataSO.shouldHideLocalPaginationForVersion = true;
            }

            versionText.color = uiAppearanceDataSO.errorLogTextColor;
        }
        else
        {
            // Nessun blocco: si può usare l'app normalmente
            if (apidataSO.shouldHideRemotePaginationForVersion ||
                apidataSO.shouldHideLocalPaginationForVersion)
            {
                if (blockRemoteVbooksForVersionPanel.activeSelf)
                {
                    blockRemoteVbooksForVersionPanel.SetActive(false);
                }

                if (blockAllVbooksForVersionPanel.activeSelf)
                {
                    blockAllVbooksForVersionPanel.SetActive(false);
                }

                if (blockAllVbooksForInvalidDevice.activeSelf)
                {
                    blockAllVbooksForInvalidDevice.SetActive(false);
                }

                apidataSO.shouldHideRemotePaginationForVersion = false;
                apidataSO.shouldHideLocalPaginationForVersion = false;
            }
        }

        // Salviamo il responseCode in locale per eventuale modalità offline
        PlayerPrefsUtility.SaveAndEncryptStringToBase64(apidataSO.APPVERSIONCODEkey, responseCode);
    }


    /// <summary>
    /// Metodo per visualizzare i dati della risposta.
    /// </summary>
    private void VisualizeResponceData()
    {
        MyDebug.Log("[Response:" + _appVersionValidationModel.response + "] " +
                  "[Response Code:" + _appVersionValidationModel.responseCode + "] " +
                  "[Message:" + _appVersionValidationModel.message + "] " +
                  "[Data:" + _appVersionValidationModel.data.release + "]");
    }
}
