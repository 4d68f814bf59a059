using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Re-checks a remembered login against the server, then either reuses the cached book page or
/// fetches it again; the configured events fire at the end of every path.
/// </summary>
public class TokenValidationController : MonoBehaviour
{    
    public List<UnityEvent> methodToCallWhenEndTokenValidation;

    [SerializeField] private APIDataSO apidataSO;
    [SerializeField] private UIAppearanceDataSO uiAppearanceDataSO;
    [SerializeField] private TMP_Text _errorMessage;
    [SerializeField] private GameObject fileBrowserPanel;
    [SerializeField] private ResourceDownloader resourceDownloader;

    private LoginController loginController;
    private GetUserVBooksController getUserVBooksController;
    private LogoutController logoutController;

    private TokenValidationModel tokenValidationModel;

    private UnityWebRequest _request;
    private WWWForm _form;

    private Transform remoteFileScrollViewContentT;

    private void Awake()
    {
        loginController = GetComponent<LoginController>();
        getUserVBooksController = GetComponent<GetUserVBooksController>();
        logoutController = GetComponent<LogoutController>();
    }

    private void Start()
    {
        remoteFileScrollViewContentT = resourceDownloader.remoteFileScrollViewContent.transform;
    }

    public void CheckSavedTokenValidation()
    {
        // Does nothing while the file browser is already open, so an open browser is not
        // re-validated.
        if (fileBrowserPanel.activeInHierarchy)
            return;

        bool isRememberMeToggleEnable = PlayerPrefsUtility.GetToggleValue(apidataSO.REMEMBERMEkey);
        apidataSO.loginDataSO.loginData.rememberMe = isRememberMeToggleEnable;

        if (!loginController.IsLoginDone)
        {
            // If RememberMe is false, skip token validation and switch to the login panel
            if (!isRememberMeToggleEnable)
            {
                ExecuteUnityEventMethodsAtTheEnd();
                // update login panel info
                loginController.UpdateLoginPanelValues();
                // close loading panel
                loginController.UpdateAuthenticationUIStatus(true);
                // close this method
                return;
            }

            // copy the email back to the field asking for it only
            // if the user has not entered one manually.
            if (loginController.emailInputField.text.Equals(string.Empty))
            {
                apidataSO.loginDataSO.loginData.email = PlayerPrefsUtility.GetAndDecryptStringFromBase64(apidataSO.EMAILkey);
            }

            // fill email field
            loginController.UpdateLoginPanelValues();
        }

        // If user ID doesn't exist, return
        if (!PlayerPrefs.HasKey(apidataSO.USERIDkey))
        {            
            ExecuteUnityEventMethodsAtTheEnd();
            return;
        }

        string retrievedUserId = PlayerPrefsUtility.GetAndDecryptStringFromBase64(apidataSO.USERIDkey);
        string retrievedAuthToken = PlayerPrefsUtility.GetAndDecryptStringFromBase64(apidataSO.AUTHTOKENkey);

        // A decrypted id that is empty or not a number counts as no id, like an empty token below.
        bool isUserIdValid = int.TryParse(retrievedUserId, out int userId);
        apidataSO.loginDataSO.loginData.userId = userId;
        apidataSO.loginDataSO.loginData.authToken = retrievedAuthToken;

        // Now, check if the saved token is still valid on the server side
        if (!string.IsNullOrEmpty(retrievedAuthToken) && isUserIdValid)
        {
            CheckSavedTokenValidation(userId, retrievedAuthToken);
        }
        else
        {
            ExecuteUnityEventMethodsAtTheEnd();
        }
    }

    private void CheckSavedTokenValidation(int userId, string authToken)
    {
        // In any circumstances, avoids user to launch login requests
        loginController.loginCanvasGroup.interactable = false;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            MyDebug.LogWarning("Nessuna connessione a Internet disponibile.");

            // Set the servers response error message
            UnityLogger.LogWithTimer(_errorMessage, "Internet connection unavailable", uiAppearanceDataSO.errorLogTextColor);   

            // The loading screen is only replaced by the login panel when no login is active yet;
            // an already logged-in user stays where they are.
            if (!loginController.IsLoginDone)
                loginController.UpdateAuthenticationUIStatus(true);

            // Manage the methods to fire - used to manage what to do if an internet connection is missing.
            ExecuteUnityEventMethodsAtTheEnd();

            return;
        }

        // Start a coroutine to handle the token validation HTTP request
        StartCoroutine(SendCheckTokenValidationRequest(userId, authToken));
    }

    IEnumerator SendCheckTokenValidationRequest(int userId, string authToken)
    {
        _form = new WWWForm();
        _form.AddField("userId", userId);
        _form.AddField("authToken", authToken);

        using (_request = UnityWebRequest.Post(apidataSO.tokenValidationUrl, _form))
        {
            yield return _request.SendWebRequest();

            // Runs for both a transport failure and a non-success HTTP result; a rejected token is
            // handled through responseCode in the other branch.
            if (_request == null || _request.result != UnityWebRequest.Result.Success)
            {
                UnityLogger.LogWithTimer(_errorMessage, _request == null ? 
                    "The request is null; this could be caused by a disconnection." : 
                    _request.error, uiAppearanceDataSO.errorLogTextColor);

                // if the user is not getting out from the camera / attached to the controller
                // and the login page is closed - so from BooksView - we close the loading panel
                // and show the login one
                // we check only for the login panel because if this script is quicker in thinking
                // the user is using a token that is expired or not valid anymore, we
                // allow only that the user could switch to the login page after token validation.
                // We need this check because otherwise, in cases like the absence of connections
                // the user gets lock & not able to pass to login page.
                if (!loginController.loginPanel.activeInHierarchy)
                {
                    loginController.UpdateAuthenticationUIStatus(true);
                }
            }
            else
            {
                // Cache JSON response
                RetrieveModelFromJSON();

                // Set the servers response error message
                SetErrorMessage();

                // The credentials are saved before the response code is checked, so the login data
                // holds them even when the server rejects them.
                SaveLoginDataSO(userId, authToken);
                CheckSuccessCondition(userId, authToken);
            }
        }

        // Runs after every response, success or failure, so listeners always get the
        // end-of-validation signal.
        ExecuteUnityEventMethodsAtTheEnd();
    }

    private void ExecuteUnityEventMethodsAtTheEnd()
    {
        for (int i = 0; i < methodToCallWhenEndTokenValidation.Count; i++)
        {
            methodToCallWhenEndTokenValidation[i].Invoke();
        }
    }

    private void SaveLoginDataSO(int userId, string authToken)
    {
        apidataSO.loginDataSO.loginData.userId = userId;
        apidataSO.loginDataSO.loginData.authToken = authToken;
    }

    private void RetrieveModelFromJSON()
    {
        tokenValidationModel = JsonUtility.FromJson<TokenValidationModel>(_request.downloadHandler.text);
    }

    private void SetErrorMessage()
    {
        // Error message from server
        if (!tokenValidationModel.message.Equals(string.Empty))
            UnityLogger.LogWithTimer(_errorMessage, tokenValidationModel.message, uiAppearanceDataSO.errorLogTextColor);
    }

    /// <summary>
    /// "000" means a valid token, and "002" makes the user log out; any other code leaves the UI as
    /// it is.
    /// </summary>
    private void CheckSuccessCondition(int userId, string authToken)
    {
        // If token is valid
        if (string.Compare(tokenValidationModel.responseCode, "000") == 0)
        {            
            // Update login panel status
            loginController.UpdateAuthenticationUIStatus(false);

            if (!loginController.IsLoginDone)
            {
                loginController.IsLoginDone = true;

                // Update email input field
                loginController.UpdateLoginPanelValues();
            }                

            // Start the process to retrieve the remote list of books
            // in cases like: 1) The saved token has isOneShot = true, so it is re-generated by the server
            // 2) user logs out afer refreshing the user vbooks, saved token then is NOT valid anymore
            // SO we need this check: if apidataSO.remoteUserVbooksSO.remoteUserVbooksData is null, we need to call GetRemoteUserVbooks
            if (apidataSO.remoteUserVbooksSO.remoteUserVbooksData == null)
            {
                getUserVBooksController.GetRemoteUserVbooks(userId, authToken);
                return;
            }

            // Token is valid, but it's the first time the user is accessing the remote books section
            if (apidataSO.remoteUserVbooksSO.remoteUserVbooksData.index.Equals(string.Empty))
            {
                getUserVBooksController.GetRemoteUserVbooks(userId, authToken);
            }
            // Token is valid, so display remote user books saved in scriptable object without calling the relative API
            else if (remoteFileScrollViewContentT.childCount == 0 || GenericUtilities.AreAllChildrenInactive(remoteFileScrollViewContentT))
            {
                // Generate the books buttons
                resourceDownloader.GenerateFileButtons(apidataSO.remoteUserVbooksSO.remoteUserVbooksData.books);

                // The cached index comes from the server as a string; a value that is not numeric
                // makes Int32.Parse throw.
                getUserVBooksController.UpdateNavigationControls(Int32.Parse(apidataSO.remoteUserVbooksSO.remoteUserVbooksData.index));
            }
        }
        else if (string.Compare(tokenValidationModel.responseCode, "002") == 0)
        {
            logoutController.ResetLoginStatus();
        }
    }

    private void VisualizeModelData()
    {
        MyDebug.Log($"[Response:{tokenValidationModel.response}] [Response Code:{tokenValidationModel.responseCode}] [Message:{tokenValidationModel.message}] [Data: ]");

        if (tokenValidationModel.data == null)
            return;

        for (int i = 0; i < tokenValidationModel.data.Count; i++)
        {
            MyDebug.Log($"[token validation data : {tokenValidationModel.data[i]}]");
        }
    }
}

[Serializable]
public class TokenValidationModel
{
    public string response;
    public string responseCode;
    public string message;
    public List<object> data;
}
