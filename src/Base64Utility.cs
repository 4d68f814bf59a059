/*
 * Turns text into Base64 of its UTF-8 bytes and back; decoding throws FormatException when the
 * input is not valid Base64.
 */
using System;
using System.Text;

public class Base64Utility
{
    public static string EncryptToBase64(string plainText)
    {
        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(plainBytes);
    }

    public static string DecryptFromBase64(string base64EncodedData)
    {
        byte[] decodedBytes = Convert.FromBase64String(base64EncodedData);
        return Encoding.UTF8.GetString(decodedBytes);
    }
}
