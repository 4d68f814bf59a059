/*
 * Holds the UI references for one entry in the local file list and forwards its buttons: load
 * passes the stored vbookInDB to the VboInitializer, close toggles the list's scroll view, and
 * delete asks the list generator to open its delete panel for that entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LocalFileButton : MonoBehaviour
{
    [HideInInspector]
    public VboInitializer vboInitializer;
    [HideInInspector]
    public LocalFileListGenerator localFileListGenerator;

    public TMP_Text titleText;

    public TMP_Text authorText;

    public TMP_Text sizeText;

    public TMP_Text versionText;

    public Outline outline;

    public VbookInDB vbookInDB;

    public TooltipButton loadTooltipButton;
    public TooltipButton deleteTooltipButton;

    public void OpenNewVBO()
    {
        vboInitializer.LoadNewVBO(vbookInDB);
    }

    public void CloseLocalVBOScrollView()
    {
        localFileListGenerator.ToggleScrollView();
    }

    public void DeleteLocalVBO()
    {
        localFileListGenerator.OpenDeleteLocalVbookPanel(vbookInDB);
    }
}
