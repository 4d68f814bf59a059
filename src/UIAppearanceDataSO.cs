/*
 * Asset holding UI colours plus the fonts and colours offered for book text. InitializeFontsName
 * and InitializeFontColors fill the hidden string lists from those assets only when the lists are
 * empty, so each acts as a one-time cache. ClearFonts empties both lists so that the next
 * initialize call rebuilds them from the current font and colour lists.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/UI/UIAppearanceDataSO", fileName = "UIAppearanceDataSO")]
public class UIAppearanceDataSO : ScriptableObject
{
    [Header("Log Text Colors")]
    public Color errorLogTextColor = Color.red;
    public Color normalLogTextColor = Color.blue;
    public Color successLogTextColor = Color.green;
    public Color warningLogTextColor = Color.yellow;

    [Header("Vbook text background appearance")]
    public List<Color> listOfColorsForRandomCanvas;
    public List<Texture> canvasTextures;

    [Header("Vbook text")]
    public List<TMP_FontAsset> vbookTextFonts;
    public List<Color> vbookTextColors;

    [Header("Local Vbook Button Colors")]
    public Color invalidLocalVbookColor = Color.red;
    public Color normalLocalVbookColor = Color.white;

    [Header("Remote Vbook Button Colors")]
    public Color invalidLocalFile_RemoteOutlineColor = Color.green;
    public Color validLocalFile_RemoteOutlineColor = Color.white;
    public Color noLocalFile_RemoteOutlineColor = Color.green;
    public Color newVersion_RemoteOutlineColor = Color.yellow;

    [HideInInspector] public List<string> vbookTextFontsName;
    [HideInInspector] public List<string> vbookTextColorsHash;

    public void InitializeFontsName()
    {
        // A non-empty list is kept even if vbookTextFonts has changed since it was filled; call
        // ClearFonts first to refresh it.
        if(vbookTextFontsName.Count == 0)
            vbookTextFontsName = StringUtilities.GetFontNames(vbookTextFonts);
    }

    public void InitializeFontColors()
    {
        if(vbookTextColorsHash.Count == 0)
            vbookTextColorsHash = StringUtilities.ColorsToHexList(vbookTextColors);
    }

    public void ClearFonts()
    {
        vbookTextColorsHash.Clear();
        vbookTextFontsName.Clear();
    }
}
