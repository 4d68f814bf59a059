/*
 * Logout reply as parsed by JsonUtility; it has no data payload.
 */
using System;

[Serializable]
public class LogoutModel
{
    public string response;
    public string responseCode;
    public string message;
}
