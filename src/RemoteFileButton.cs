/*
 * Holds the UI references for one entry in the remote file list. DownloadVBO hands the entry's
 * remote book record and target local path to the ResourceDownloader, and other code can change
 * the outline colour.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RemoteFileButton : MonoBehaviour
{
    [HideInInspector]
    public ResourceDownloader resourceDownloader;
    [HideInInspector]
    public RemoteUserVbookBook remoteUserVbookBook;

    public TMP_Text titleText;

    public TMP_Text authorText;

    public TMP_Text sizeText;

    public TMP_Text versionText;

    public GameObject newLabel;

    public Outline buttonOutline;

    public TooltipButton tooltipButton;

    [HideInInspector]
    public string finalLocalFilePath;
    public void DownloadVBO()
    {
        resourceDownloader.DownloadFile(remoteUserVbookBook, finalLocalFilePath);
    }

    public void SetRemoteButtonOutLineColour(Color outlineColor)
    {
        // The colour is assigned only when it differs from the current one.
        if (buttonOutline.effectColor != outlineColor)
        {
            buttonOutline.effectColor = outlineColor;
        }
    }
}
