/*
 * Static helpers that format times, compare dotted version strings, check email addresses, convert
 * between colors and hex text, swap two words, list font names and parse floats with a fallback.
 * The public methods are static and read no instance state, so callers need no instance of this
 * component; the component only keeps a reference to itself when it wakes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class StringUtilities : MonoBehaviour
{
    private StringUtilities me;    

    private void Awake()
    {
        me = this;
    }

    /// <summary>
    /// Splits the seconds into whole hours, minutes and seconds, dropping fractions: 3725.9 gives
    /// 1, 2 and 5 and returns 01:02:05, while 125 gives 02:05 because the hour field is shown only
    /// when hours exceed zero.
    /// </summary>
    public static string FormatTime(double timeInSeconds)
    {
        int hours = Mathf.FloorToInt((float)(timeInSeconds / 3600));
        int minutes = Mathf.FloorToInt((float)((timeInSeconds % 3600) / 60));
        int seconds = Mathf.FloorToInt((float)(timeInSeconds % 60));
        if (hours > 0)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
        }
        else
        {
            return string.Format("{0:D2}:{1:D2}", minutes, seconds);
        }
    }

    /// <summary>
    /// Compares the numbers part by part and pads the shorter version with zeros, so remote 1.2.0
    /// against local 1.2 is not newer, while remote 1.10 against local 1.2 is, since 10 beats 2 as
    /// a number. Equal versions return false.
    /// </summary>
    public static bool IsNewerVersion(string localVersion, string remoteVersion)
    {
        int[] localVer = ParseVersion(localVersion);        
        int[] remoteVer = ParseVersion(remoteVersion);

        for (int i = 0; i < Math.Max(localVer.Length, remoteVer.Length); i++)
        {
            int localPart = (i < localVer.Length) ? localVer[i] : 0;
            int remotePart = (i < remoteVer.Length) ? remoteVer[i] : 0;

            if (remotePart > localPart)
            {
                return true;
            }
            else if (remotePart < localPart)
            {
                return false;
            }
        }

        return false;
    }

    private static int[] ParseVersion(string version)
    {        
        // A part that is not a plain integer, such as "3b", counts as 0.
        return version.Split('.').Select(s => int.TryParse(s, out int n) ? n : 0).ToArray();
    }

    public static bool IsValidEmail(string email)
    {
        // Controllo email vuota o null
        if (string.IsNullOrWhiteSpace(email))
            return false;

        // Verifica rapida che sia presente esattamente una @
        if (email.Split('@').Length - 1 != 1)
            return false;

        try
        {
            // MailAddress throws on malformed input, which the catch turns into false; only its
            // Host part is checked further.
            var addr = new MailAddress(email);

            // Regex: inizia con lettera o numero, poi possiamo avere lettere, numeri, punti o trattini
            // Nessun trattino o punto iniziale
            string pattern = @"^[a-zA-Z0-9][a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";

            // The host must start with a letter or digit, have at least one more character before
            // a final dot, and end in two or more letters, so "a.io" fails while "ab.io" passes.
            return Regex.IsMatch(addr.Host, pattern);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns white for any string that ColorUtility cannot parse.
    /// </summary>
    public static Color GetColorFromHex(string hex)
    {
        if (ColorUtility.TryParseHtmlString(hex, out var color))
        {
            return color;
        }
        return Color.white; 
    }

    /// <summary>
    /// A placeholder keeps the second replacement from undoing the first: swapping "cat" and "dog"
    /// in "cat dog" gives "{temp} dog", then "{temp} cat", then "dog cat".
    /// </summary>
    public static string SwapWords(string originalText, string firstWord, string secondWord)
    {
        return originalText.Replace(firstWord, "{temp}")
                           .Replace(secondWord, firstWord)
                           .Replace("{temp}", secondWord);
    }

    public static string ColorToHexText(Color color)
    {
        // Alpha is dropped here; ColorsToHexList can keep it when asked.
        return "#" + ColorUtility.ToHtmlStringRGB(color);
    }

    public static List<string> ColorsToHexList(List<Color> colors, bool includeAlpha = false)
    {
        List<string> hexList = new();
        foreach (var color in colors)
        {
            // Aggiungi il simbolo '#' agli hex code
            string hex = includeAlpha
                ? "#" + ColorUtility.ToHtmlStringRGBA(color)  // Se includeAlpha è true, passa a RGBA (4 componenti)
                : "#" + ColorUtility.ToHtmlStringRGB(color);  // Altrimenti, solo RGB (3 componenti)

            hexList.Add(hex);
        }
        return hexList;
    }


    public static List<string> GetFontNames(List<TMP_FontAsset> fonts)
    {
        List<string> fontNames = new();

        foreach (TMP_FontAsset font in fonts)
        {
            fontNames.Add(font.name);
        }

        return fontNames;
    }

    /// <summary>
    /// float.TryParse uses the current culture's number format; on failure the input is logged and
    /// defaultValue is returned.
    /// </summary>
    public static float FromStringToFloat(string value, float defaultValue)
    {
        if (float.TryParse(value, out float result))
        {
            return result;
        }
        else
        {
            MyDebug.LogWarning("From string to float conversion failed. Value string is: " + value + " So, return default value: " + defaultValue.ToString());
            return defaultValue;
        }
    }
}
