/*
 * Logs the user out. Logout refuses when offline or while a request is pending, locks the remote
 * vbook bar, and posts userId and authToken. A reply of "000" or "002" resets the login state
 * through ResetLoginStatus. Any other reply leaves the user logged in. The bar is unlocked again
 * after every completed request. On quit, stored credentials are deleted if the user is logged in
 * without remember-me.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

public class LogoutController : MonoBehaviour
{
    [SerializeField] TMP_Text logOutMessageText;
    [SerializeField] APIDataSO apidataSO;
    [SerializeField] private UIAppearanceDataSO uiAppearanceDataSO;
    [SerializeField] private ResourceDownloader resourceDownloader;
    private LoginController loginController;
    private GetUserVBooksController getUserVBooksController;
    private WWWForm _form;
    private LogoutModel _logoutModel;
    private UnityWebRequest _request;
    /// <summary>
    /// Guards against overlapping logout requests; cleared once the coroutine finishes, on success
    /// or failure.
    /// </summary>
    private bool isApiCalled = false;

    private void Awake()
    {
        loginController = GetComponent<LoginController>();
        getUserVBooksController = GetComponent<GetUserVBooksController>();
    }

    public void Logout()
    {
        // When offline, nothing is locked and the flag is not set, so the user can retry later.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UnityLogger.LogWithTimer(logOutMessageText, "Internet connection unavailable",
                uiAppearanceDataSO.errorLogTextColor, null);
            return;
        }

        if (isApiCalled)
            return;

        // Disattivo il canvasgroup del pannello dei remoteVBook
        getUserVBooksController.remoteRemoteVbooksBottomUICanvasGroup.interactable = false;
        MyDebug.Log("logout chiamato");
        isApiCalled = true;
        StartCoroutine(SendLogout());
    }

    private System.Collections.IEnumerator SendLogout()
    {
        _form = new WWWForm();
        // userId goes in as an int field and authToken as a string, both read from the shared
        // LoginDataSO.
        _form.AddField("userId", apidataSO.loginDataSO.loginData.userId);
        _form.AddField("authToken", apidataSO.loginDataSO.loginData.authToken);

        using (_request = UnityWebRequest.Post(apidataSO.logOutUrl, _form))
        {
            yield return _request.SendWebRequest();

            if (_request.result != UnityWebRequest.Result.Success)
            {
                MyDebug.Log(_request.error);
                UnityLogger.LogWithTimer(logOutMessageText, _request.error,
                    uiAppearanceDataSO.errorLogTextColor, null);
            }
            else
            {
                RetrieveModelFromJSON();
                SetErrorMessage();
                CheckLogoutCondition();
                VisualizeLogoutData();
            }

            // Runs whether or not the request succeeded, so a network error does not leave the bar
            // locked or block further logout attempts.
            isApiCalled = false;

            // risariliaziono il canvasgroup del pannello dei remoteVBook
            getUserVBooksController.remoteRemoteVbooksBottomUICanvasGroup.interactable = true;
        }
    }

    /// <summary>
    /// Metodo per deserializzare la risposta JSON in un oggetto LogoutModel.
    /// </summary>
    private void RetrieveModelFromJSON()
    {
        _logoutModel = JsonUtility.FromJson<LogoutModel>(_request.downloadHandler.text);
    }

    private void SetErrorMessage()
    {
        if (!_logoutModel.message.Equals(string.Empty))
        {
            UnityLogger.LogWithTimer(logOutMessageText, _logoutModel.message,
                uiAppearanceDataSO.errorLogTextColor, null);
        }
    }

    private void CheckLogoutCondition()
    {
        // "000" and "002" lead to the same local reset; per the existing note, the server has
        // already reset the token for "002".
        if (string.Compare(_logoutModel.responseCode, "000") == 0)
        {
            MyDebug.Log("logout avvenuto con successo");
            ResetLoginStatus();
            loginController.loginCanvasGroup.interactable = true;
        }
        else if (string.Compare(_logoutModel.responseCode, "002") == 0)
        {
            // server fa già il reset del token
            MyDebug.LogWarning(
                "LogOut : token non valido. Reset login status automatico.");
            ResetLoginStatus();
            loginController.loginCanvasGroup.interactable = true;
        }

        // Riattivo il canvasgroup del pannello dei remoteVBook
        getUserVBooksController.remoteRemoteVbooksBottomUICanvasGroup.interactable = true;
    }

    /// <summary>
    /// Metodo per visualizzare i dati della risposta.
    /// </summary>
    private void VisualizeLogoutData()
    {
        MyDebug.Log("[Response:" + _logoutModel.response + "] " +
                  "[Response Code:" + _logoutModel.responseCode + "] " +
                  "[Message:" + _logoutModel.message + "]");
    }

    /// <summary>
    /// Also callable from outside this class. It marks the user logged out, pauses resource
    /// downloads, clears the SO and stored credentials only when remember-me is off, and shows the
    /// login panel again.
    /// </summary>
    public void ResetLoginStatus()
    {
        loginController.IsLoginDone = false;
        resourceDownloader.PauseDownload();

        // Caso RememberMe = false
        if (!loginController.rememberMeToggle.isOn)
        {
            apidataSO.loginDataSO.ResetLoginDataSO();
            DeleteCredentialsInPlayerPrefs();
        }

        // Ridisplaya il pannello di login e aggiorna lo stato del bottone RefreshUserVbooks
        loginController.UpdateAuthenticationUIStatus(true);
    }

    /// <summary>
    /// Deletes only user id, token and email, so the remember-me setting remains.
    /// </summary>
    private void DeleteCredentialsInPlayerPrefs()
    {
        // utilizziamo Unity Delete Key (la key relativa a remember miel è sempre salvata)
        PlayerPrefsUtility.DeleteCredential(apidataSO.USERIDkey);
        PlayerPrefsUtility.DeleteCredential(apidataSO.AUTHTOKENkey);
        PlayerPrefsUtility.DeleteCredential(apidataSO.EMAILkey);
    }

    private void OnApplicationQuit()
    {
        // Covers quitting while logged in with remember-me off, so the credentials written at
        // login do not survive to the next launch.
        if (loginController.IsLoginDone && !loginController.rememberMeToggle.isOn)
        {
            DeleteCredentialsInPlayerPrefs();
            MyDebug.Log(
                "OnApplicationQuit: isloginDown = true  and rememberMeToggle = false. Deleted credentials playerprefs");
        }
    }
}
