/*
 * Login reply as parsed by JsonUtility; data carries userId and authToken.
 */
using System;

[Serializable]
public class LoginModel
{
    public string response;
    public string responseCode;
    public string message;
    public LoginData data;
}
