/*
 * Drives the login panel. Login checks the inputs locally, then a coroutine posts email and
 * password. The JSON reply is parsed into LoginModel, and its data is copied into the shared
 * LoginDataSO along with the typed email, password and remember-me state. Response code "000"
 * marks the user as logged in, asks GetUserVBooksController for the user's remote vbooks, and
 * hides the login panel. It also clears or refills the fields, stores the credentials in
 * PlayerPrefs and records the user id in the database. The canvas group is disabled while a
 * request runs and re-enabled on every exit path.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;
using Toggle = UnityEngine.UI.Toggle;

public class LoginController : MonoBehaviour
{
    public GameObject loginPanel;
    [SerializeField] private APIDataSO apidataSO;
    [SerializeField] private FileManagersDataSO fileManagersDataSO;
    [SerializeField] private UIAppearanceDataSO uiAppearanceDataSO;

    //login UI
    [SerializeField] private TMP_Text _errorMessage;
    public Toggle rememberMeToggle;
    public TMP_InputField emailInputField;
    public TMP_InputField passwordInputField;

    /// <summary>
    /// Filled in Start from loginPanel, so Login and UpdateAuthenticationUIStatus need Start to
    /// have run first.
    /// </summary>
    [HideInInspector]
    public CanvasGroup loginCanvasGroup; // CanvasGroup to disable iteraction with login panel when necessary

    [SerializeField] private GameObject remoteVbooksBottomUI;
    [SerializeField] private ToggleMovementButton toggleMovementButton;
    private LoginModel _loginModel;
    private UnityWebRequest _request;
    private WWWForm _form;
    private GetUserVBooksController getUserVBooksController;


    private bool isLoginDone = false;

    /// <summary>
    /// The setter mirrors the value into GenericUtilities.isLoggedIn so other code sees the same
    /// login state; LogoutController clears it through this setter.
    /// </summary>
    public bool IsLoginDone
    {
        get { return isLoginDone; }
        set
        {
            isLoginDone = value;
            GenericUtilities.isLoggedIn = value;
        }
    }


    private void Awake()
    {
        // GetUserVBooksController must be on the same GameObject; CheckLoginCondition calls it
        // after a successful login.
        getUserVBooksController = GetComponent<GetUserVBooksController>();
    }

    private void Start()
    {
        remoteVbooksBottomUI.SetActive(false);
        loginCanvasGroup = loginPanel.GetComponent<CanvasGroup>();
        // On the VR platform the soft keyboard is suppressed for both credential fields.
        if (fileManagersDataSO.currentPlatform == AppPlatform.isVr)
        {
            emailInputField.shouldHideSoftKeyboard = true;
            passwordInputField.shouldHideSoftKeyboard = true;
        }
    }

    public void Login()
    {
        // Input is locked first, so each early return below must unlock it again or the panel
        // stays frozen.
        loginCanvasGroup.interactable = false;

        string email = emailInputField.text;
        string password = passwordInputField.text;
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            UnityLogger.LogWithTimer(_errorMessage, "Username and password cannot be empty.",
                uiAppearanceDataSO.errorLogTextColor, null);
            loginCanvasGroup.interactable = true;
            return;
        }

        if (!StringUtilities.IsValidEmail(email))
        {
            UnityLogger.LogWithTimer(_errorMessage, "Please enter a valid email address.",
                uiAppearanceDataSO.errorLogTextColor, null);
            loginCanvasGroup.interactable = true;
            return;
        }

        StartCoroutine(SendLogin());
    }

    private System.Collections.IEnumerator SendLogin()
    {
        _form = new WWWForm();
        _form.AddField("email", emailInputField.text);
        _form.AddField("password", passwordInputField.text);

        using (_request = UnityWebRequest.Post(apidataSO.loginUrl, _form))
        {
            yield return _request.SendWebRequest();

            // On a failed request only the error is shown and input unlocked; the SO and
            // PlayerPrefs are left untouched.
            if (_request.result != UnityWebRequest.Result.Success)
            {
                MyDebug.Log(_request.error);
                UnityLogger.LogWithTimer(_errorMessage, _request.error,
                    uiAppearanceDataSO.errorLogTextColor, null);
                loginCanvasGroup.interactable = true;
            }
            else
            {
                RetrieveModelFromJSON();
                SetErrorMessage();
                // SaveDataInSO runs before CheckLoginCondition because that method reads userId
                // and authToken from the SO, not from _loginModel.
                SaveDataInSO();
                CheckLoginCondition();
                VisualizeLoginData();
            }
        }
    }

    /// <summary>
    /// Metodo per deserializzare la risposta JSON in un oggetto LoginModel.
    /// </summary>
    private void RetrieveModelFromJSON()
    {
        _loginModel = JsonUtility.FromJson<LoginModel>(_request.downloadHandler.text);
    }

    private void SetErrorMessage()
    {
        if (!_loginModel.message.Equals(string.Empty))
        {
            UnityLogger.LogWithTimer(_errorMessage, _loginModel.message,
                uiAppearanceDataSO.errorLogTextColor, null);
        }
    }

    private void SaveDataInSO()
    {
        // Replaces the SO's LoginData with the deserialized object, then overwrites email,
        // password and rememberMe with what the user entered, since those come from the UI and not
        // from the server.
        apidataSO.loginDataSO.loginData = _loginModel.data;
        apidataSO.loginDataSO.loginData.email = emailInputField.text;
        apidataSO.loginDataSO.loginData.password = passwordInputField.text;
        apidataSO.loginDataSO.loginData.rememberMe = rememberMeToggle.isOn;
    }

    private void CheckLoginCondition()
    {
        // Only "000" counts as success. Any other code leaves IsLoginDone unchanged and just
        // unlocks input, with the server message already shown.
        if (string.Compare(_loginModel.responseCode, "000") == 0)
        {
            IsLoginDone = true;
            getUserVBooksController.GetRemoteUserVbooks(apidataSO.loginDataSO.loginData.userId,
                apidataSO.loginDataSO.loginData.authToken);


            UpdateAuthenticationUIStatus(false);
            // Runs after IsLoginDone is set to true, so the password field is cleared. The email
            // field is kept only when remember-me is on.
            UpdateLoginPanelValues();
            SaveCredentialsInPlayerPrefs();

            // The user id is written only when the database exists or could be created.
            if (DatabaseManager.CheckAndCreateDatabaseIfNeeded())
            {
                DatabaseManager.UpdateUserId(apidataSO.loginDataSO.loginData.userId);
            }
        }

        // Reached on success and on refusal alike, so the panel is never left locked after a
        // parsed reply.
        loginCanvasGroup.interactable = true;
    }

    /// <summary>
    /// Metodo per visualizzare i dati della risposta.
    /// </summary>
    private void VisualizeLoginData()
    {
        MyDebug.Log("[Response:" + _loginModel.response + "] " +
                  "[Response Code:" + _loginModel.responseCode + "] " +
                  "[Message:" + _loginModel.message + "] " +
                  "[User ID:" + _loginModel.data.userId.ToString() + "]");
    }

    public void OnLoginInputFieldSelect()
    {
        _errorMessage.text = string.Empty;
        // Typing in a field turns off player movement and rotation so key presses do not move the
        // view.
        if (toggleMovementButton != null && toggleMovementButton.gameObject.activeInHierarchy)
        {
            toggleMovementButton.MovementOff();
            toggleMovementButton.RotationOff();
        }
    }

    public void OnLoginInputFieldDeselct()
    {
        // Movement comes back only when neither field has focus, so tabbing from email to password
        // keeps it off.
        if (toggleMovementButton != null && toggleMovementButton.gameObject.activeInHierarchy &&
            !emailInputField.isFocused && !passwordInputField.isFocused)
        {
            toggleMovementButton.MovementOn();
            toggleMovementButton.RotationOn();
        }
    }

    /// <summary>
    /// userId is stored as its decimal string; all three values go through PlayerPrefsUtility's
    /// base64 encoding.
    /// </summary>
    private void SaveCredentialsInPlayerPrefs()
    {
        // Salvataggio delle credenziali nello storage
        PlayerPrefsUtility.SaveAndEncryptStringToBase64(apidataSO.USERIDkey,
            apidataSO.loginDataSO.loginData.userId.ToString());
        PlayerPrefsUtility.SaveAndEncryptStringToBase64(apidataSO.AUTHTOKENkey,
            apidataSO.loginDataSO.loginData.authToken);
        PlayerPrefsUtility.SaveAndEncryptStringToBase64(apidataSO.EMAILkey,
            apidataSO.loginDataSO.loginData.email);
    }


    public void SaveRememberMeInPlayerPrefs()
    {
        // Skips the PlayerPrefs write when the toggle already matches the SO, so repeated toggle
        // events with the same value do nothing.
        if (apidataSO.loginDataSO.loginData.rememberMe == rememberMeToggle.isOn)
        {
            return;
        }

        // Salvataggio delle impostazioni nello storage
        PlayerPrefsUtility.SaveToggleValue(apidataSO.REMEMBERMEkey, rememberMeToggle.isOn);
        apidataSO.loginDataSO.loginData.rememberMe = rememberMeToggle.isOn;
    }

    /// <summary>
    /// showLogin true shows the login panel and hides the remote vbook bar. False does the
    /// opposite, unless the version check has set the remote pagination flag, which keeps the bar
    /// hidden.
    /// </summary>
    public void UpdateAuthenticationUIStatus(bool showLogin)
    {
        loginCanvasGroup.interactable = showLogin;
        loginPanel.SetActive(showLogin);

        if (!apidataSO.shouldHideRemotePaginationForVersion)
        {
            remoteVbooksBottomUI.SetActive(!showLogin);
        }
        else
        {
            remoteVbooksBottomUI.SetActive(false);
        }
    }

    public void UpdateLoginPanelValues()
    {
        bool isRememberMeActive = apidataSO.loginDataSO.loginData.rememberMe;
        string email = apidataSO.loginDataSO.loginData.email;

        if (isRememberMeActive)
        {
            // Config email: se non ha valore 'null' ed è diversa dal valore attualmente mostrato
            if (!email.Equals(string.Empty) && !emailInputField.text.Equals(email))
            {
                emailInputField.text = email;
            }
        }
        else
        {
            // Se il login è avvenuto con successo e sono **false**, devo PULIRE i campi,
            // per evitare che le credenziali dell'utente rimangano salvate
            if (isLoginDone && !emailInputField.text.Equals(string.Empty))
            {
                emailInputField.text = string.Empty;
            }
        }

        // Per la password, l'app non la salva (giustamente), quindi se l'utente fa il login,
        // devo cancellare del tutto la password per sicurezza
        if (isLoginDone && !passwordInputField.text.Equals(string.Empty))
        {
            passwordInputField.text = string.Empty;
        }

        // Sincronizzazione del toggle con ciò che è in SO
        if (rememberMeToggle.isOn != isRememberMeActive)
        {
            rememberMeToggle.isOn = isRememberMeActive;
        }
    }


    private void OnApplicationQuit()
    {
    }
}
