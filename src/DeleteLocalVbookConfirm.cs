/*
 * Confirmation panel for deleting a local vbook. The caller must fill vbookInDBToDelete and
 * localFileListGenerator before showing it. Either answer hides the panel again.
 */
using TMPro;
using UnityEngine;

public class DeleteLocalVbookConfirm : MonoBehaviour
{
    public TMP_Text vbookNameToDeletedText;

    [HideInInspector] public VbookInDB vbookInDBToDelete;
    [HideInInspector] public LocalFileListGenerator localFileListGenerator;

    [SerializeField] TMP_Text logText;
    [SerializeField] UIAppearanceDataSO uIAppearanceDataSO; //qui ci sono variabili relative alla UI (colori, font...)
    public void ConfirmDeleteLocalVbo()
    {
       
        // With no target set, nothing is deleted and an error line is logged instead.
        if (vbookInDBToDelete != null)
        {
            localFileListGenerator.DeleteVboFile(vbookInDBToDelete);
        }
        else
        {
            UnityLogger.LogWithTimer(logText, "Error: Impossible to Delete this file.", uIAppearanceDataSO.errorLogTextColor);
        }

        // This runs on both branches, so a failed delete also closes the panel.
        gameObject.SetActive(false);
    }

    public void CancelDeleteLocalVbo()
    {
        vbookInDBToDelete = null;
        UnityLogger.LogWithTimer(logText, "VBook deletion canceled.", uIAppearanceDataSO.normalLogTextColor);
        gameObject.SetActive(false);

    }
}
