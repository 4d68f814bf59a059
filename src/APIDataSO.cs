/*
 * Central configuration asset shared by the login, logout and version-check controllers. It links
 * the login and remote-vbook data assets, holds two runtime flags that the version check sets to
 * hide pagination, and stores the PlayerPrefs key names, endpoint addresses and the remote page
 * size.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "APIDataSO", menuName = "API/Api Data")]
public class APIDataSO : ScriptableObject
{
    [Header("Api SOs")] public LoginDataSO loginDataSO;
    public RemoteUserVbooksSO remoteUserVbooksSO;

    /// <summary>
    /// Written by AppVersionValidationController and read by
    /// LoginController.UpdateAuthenticationUIStatus to keep the remote vbook bar hidden while the
    /// app version is blocked.
    /// </summary>
    [HideInInspector] public bool shouldHideRemotePaginationForVersion = false;
    [HideInInspector] public bool shouldHideLocalPaginationForVersion = false;

    /// <summary>
    /// Key names under which the controllers store and delete values through PlayerPrefsUtility.
    /// </summary>
    [Header("PlayerPref Keys")] public string USERIDkey = "userId";
    public string AUTHTOKENkey = "authToken";
    public string EMAILkey = "email";
    public string REMEMBERMEkey = "remember";
    /// <summary>
    /// Holds the last version response code, so the version check can run offline.
    /// </summary>
    public string APPVERSIONCODEkey = "appValidationCode";


    [Header("Api url")] public string appVersionUrl = "https://service.example/api/deviceLastRelease";
    public string loginUrl = "https://service.example/api/login";
    public string logOutUrl = "https://service.example/api/logout";
    public string tokenValidationUrl = "https://service.example/api/tokenValidation";
    public string getUserVBooksUrl = "https://service.example/api/getUserVBooks";


    [Header("Pagination")] public int itemsPerPageForRemoteVbook = 16;
}
