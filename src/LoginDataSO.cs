/*
 * Asset that holds the current user's LoginData so the controllers share it; ResetLoginDataSO
 * blanks every field and sets userId to 0.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LoginData", menuName = "Authentication/Login Data")]
public class LoginDataSO : ScriptableObject
{
    public LoginData loginData;

    public void ResetLoginDataSO()
    {
        loginData.email = string.Empty;
        loginData.password = string.Empty;
        loginData.authToken = string.Empty;
        loginData.userId = 0;
        loginData.rememberMe = false;
    }
}
