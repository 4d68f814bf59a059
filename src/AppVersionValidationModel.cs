/*
 * Shapes that JsonUtility fills from the version-check response; field names must match the JSON
 * keys.
 */
using System;

[Serializable]
public class AppVersionValidationData
{
    public string release;
}

[Serializable]
public class AppVersionValidationModel
{
    public string response;
    public string responseCode;
    public string message;
    public AppVersionValidationData data;
}
