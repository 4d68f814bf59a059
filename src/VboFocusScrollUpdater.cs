using UnityEngine;

public class VboFocusScrollUpdater : MonoBehaviour
{

    private LocalFileListGenerator localFileListGenerator;

    private void Awake()
    {
        localFileListGenerator = GetComponent<LocalFileListGenerator>();
    }

    /// <summary>
    /// Gestisce il focus dell'applicazione per aggiornare la visualizzazione della scroll view se necessario.
    /// </summary>
    /// <param name="focus">Indica se l'applicazione ha acquisito il focus dall'utente.</param>
    private void OnApplicationFocus(bool focus)
    {
        // Se l'applicazione ha ottenuto il focus
        if (focus)
        {
            // se scrollview è visibile devo aggiornare i bottoni dei vbo
            if (localFileListGenerator.localFileBrowserPanel.activeInHierarchy)
            {
                MyDebug.Log("focusRiacquistato e scrollview visibile. Rigenero i bottoni dei file locali");
                localFileListGenerator.GenerateFileButtons(); // Aggiorna i bottoni dei file locali
            }
        }
    }
}
