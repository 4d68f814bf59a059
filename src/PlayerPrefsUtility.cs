/*
 * Wraps PlayerPrefs for strings passed through Base64Utility and for boolean toggles, and each
 * write calls PlayerPrefs.Save straight away so the change is written out at once.
 */
using UnityEngine;

public class PlayerPrefsUtility
{
    public static void SaveAndEncryptStringToBase64(string key, string value)
    {
        string encrypted = Base64Utility.EncryptToBase64(value);
        PlayerPrefs.SetString(key, encrypted);
        PlayerPrefs.Save();
    }

    public static void DeleteCredential(string key)
    {
        PlayerPrefs.DeleteKey(key); // Cancella la chiave salvata in PlayerPrefs
        PlayerPrefs.Save(); // Salva le modifiche immediatamente
    }

    public static string GetAndDecryptStringFromBase64(string key)
    {
        string encrypted = PlayerPrefs.GetString(key);
        return Base64Utility.DecryptFromBase64(encrypted);
    }

    /// <summary>
    /// When the key is missing, the default value also goes through DecryptFromBase64, so callers
    /// must pass it in the same encoded form that is stored.
    /// </summary>
    public static string GetAndDecryptStringFromBase64(string key, string defaultValue)
    {
        string encrypted = PlayerPrefs.GetString(key, defaultValue);
        return Base64Utility.DecryptFromBase64(encrypted);
    }

    public static void SaveToggleValue(string key, bool value)
    {
        int intValue = value ? 1 : 0;
        PlayerPrefs.SetInt(key, intValue);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Only a stored 1 reads as true; a missing key or any other integer reads as false.
    /// </summary>
    public static bool GetToggleValue(string key)
    {
        return PlayerPrefs.GetInt(key, 0) == 1;
    }
}
