/*
 * One user's login fields, used both in LoginDataSO and as the data payload of LoginModel.
 */
using System;
using UnityEngine;

[Serializable]
public class LoginData
{
    public int userId;
    public string authToken;
    public string email;
    public string password;
    public bool rememberMe;
}
