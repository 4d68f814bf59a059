using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Manages encryption and decryption of file and database keys using AES with a fixed hash.
/// </summary>
public class KeyManager : MonoBehaviour
{
    #region Private-Static-Fields

    // Static reference to the instance of the class
    private static KeyManager me;

    // Chiave AES temporanea per il database protetta
    private static byte[] encryptedDBKey;

    #endregion

    #region Awake

    /// <summary>
    /// Stores the instance of the KeyManager for global access.
    /// </summary>
    private void Awake()
    {
        // Assign the instance of this class to a static variable for global access
        me = this;
    }

    #endregion

    #region Aes And Database Key

    private static byte[] GetFixedAesDbKey()
    {
        string staticKey = "MDAwMDAwMDAwMDAwMDAwMA==";
        return Convert.FromBase64String(staticKey);
    }

    /// <summary>
    /// Imposta la chiave protetta per il database SQLite-net.
    /// </summary>
    public static void SetDBEncryptedKey()
    {
        string deviceId = DatabaseManager.GetDeviceIdForDatabase();

        while (deviceId.Length < 16)
        {
            deviceId += deviceId;
        }

        deviceId = deviceId.Substring(0, 16);

        byte[] iv = Encoding.UTF8.GetBytes(deviceId);
        string key = deviceId.Substring(0, 8) + Encoding.UTF8.GetString(GetFixedAesDbKey()).Substring(8, 8);
        byte[] keyBytes = Encoding.UTF8.GetBytes(key);

        encryptedDBKey = EncryptDbKey(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(GetFixedAesDbKey()).Substring(8, 8) + deviceId.Substring(0, 8)), keyBytes, iv);

        Array.Clear(iv, 0, iv.Length);
        Array.Clear(keyBytes, 0, keyBytes.Length);

        key = null;
        deviceId = null;
    }


    /// <summary>
    /// Restituisce la chiave AES decriptata per lo sqlite-net-pcl db.
    /// </summary>
    /// <returns>stringa contenente la chiave decriptata.</returns>
    public static string GetDBDecryptedKey()
    {
        if (encryptedDBKey == null)
        {
            throw new InvalidOperationException("La chiave non è stata ancora impostata. Chiama SetDBEncryptedKey() prima.");
        }

        return DecryptDbKey(encryptedDBKey);
    }

    /// <summary>
    /// Encrypts the provided data using AES encryption with the given key and IV.
    /// </summary>
    /// <param name="dataToencrypt">The data to be encrypted.</param>
    /// <returns>Returns the encrypted data as a byte array.</returns>
    private static byte[] EncryptDbKey(byte[] dataToencrypt, byte[] key, byte[] iv)
    {
        try
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                {
                    return encryptor.TransformFinalBlock(dataToencrypt, 0, dataToencrypt.Length);
                }
            }
        }
        finally
        {
            if (key != null) Array.Clear(key, 0, key.Length);
            if (iv != null) Array.Clear(iv, 0, iv.Length);
        }
    }

    /// <summary>
    /// Decrypts the provided encrypted data using AES encryption with keys derived from the device id and fixed key.
    /// </summary>
    /// <param name="encrypted">The encrypted data to be decrypted.</param>
    /// <returns>Returns the decrypted data as a string.</returns>
    private static string DecryptDbKey(byte[] encrypted)
    {
        string deviceId = DatabaseManager.GetDeviceIdForDatabase();

        while (deviceId.Length < 16)
        {
            deviceId += deviceId;
        }

        deviceId = deviceId.Substring(0, 16);

        byte[] iv = Encoding.UTF8.GetBytes(deviceId);
        string key = deviceId.Substring(0, 8) + Encoding.UTF8.GetString(GetFixedAesDbKey()).Substring(8, 8);
        byte[] keyBytes = Encoding.UTF8.GetBytes(key);

        try
        {
            using (Aes aes = Aes.Create())
            {

                aes.Key = keyBytes;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                {
                    byte[] decrypted = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
                    return Encoding.UTF8.GetString(decrypted);
                }
            }
        }
        finally
        {
            if (keyBytes != null) Array.Clear(keyBytes, 0, keyBytes.Length);
            if (iv != null) Array.Clear(iv, 0, iv.Length);
            key = null;
            deviceId = null;
        }
    }
    #endregion

    #region Get Static Keys

    /// <summary>
    /// Returns the static file key.
    /// </summary>
    /// <returns>Returns the key as a byte array.</returns>
    public static byte[] GetDeoffuskedFileKey()
    {
        return DecryptOffuskedKey("", true);
    }

    /// <summary>
    /// Returns the static file IV.
    /// </summary>
    /// <returns>Returns the IV as a byte array.</returns>
    public static byte[] GetDeoffuskedFileIv()
    {
        return DecryptOffuskedKey("", false);
    }

    /// <summary>
    /// Internal method to extract the static key or IV from the fixed value.
    /// </summary>
    /// <param name="offuscatedValue">The fixed value.</param>
    /// <param name="isKey">Indicates whether the key or IV should be extracted.</param>
    /// <returns>Returns the key or IV as a byte array.</returns>
    private static byte[] DecryptOffuskedKey(string offuscatedValue, bool isKey)
    {
        string keyOrIv = string.Empty;
        try
        {
            if (isKey)
            {
                keyOrIv = offuscatedValue.Substring(0,16);
            }
            else
            {
                keyOrIv = offuscatedValue.Substring(16, 16);
            }
            
            return Encoding.UTF8.GetBytes(keyOrIv);
        }
        finally
        {
            keyOrIv = null;
        }
    }

    #endregion
}
