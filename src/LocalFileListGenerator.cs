using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using System.Linq;
using Priralio.LocalPlayerMovement;
using TMPro;

/// <summary>
/// Gestisce l'elenco dei file locali, la paginazione e l'interfaccia utente correlata.
/// </summary>
public class LocalFileListGenerator : MonoBehaviour
{
    #region Public-Fields

    [Header("Local File Generator Data")]
    public GameObject localFileBrowserPanel;
    public GameObject scrollViewContent;
    public GameObject buttonPrefab;
    [SerializeField]
    private FileManagersDataSO fileManagersDataSO;
    [SerializeField]
    private UIAppearanceDataSO uIAppearanceDataSO;
    [SerializeField]
    private APIDataSO aPIDataSO;

    [SerializeField]
    private TMP_Text logFileBrowserText;

    [SerializeField]
    private DeleteLocalVbookConfirm deleteLocalVbookConfirm;

    [SerializeField]
    private PoolingSystem poolingSystem;

    #endregion

    #region Refs To Script In Editor

    [Header("Local pagination")]
    [SerializeField]
    private Button previousPageButton;
    [SerializeField]
    private Button nextPageButton;
    [SerializeField]
    private TMP_Text currentPageText;
    [SerializeField]
    private ScrollRect localFileScrollViewScrollRect;

    [Header("UI data")]
    [SerializeField]
    private GameObject localVbooksBottomUI;

    [Header("Tooltip Manager")]
    [SerializeField]
    private TooltipManager tooltipManager;

    #endregion

    #region Private-Fields

    private int currentPage;
    private VboInitializer vboInitializer;
    private ResourceDownloader resourceDownloader;
    private bool isGeneratingButtons;
    private CanvasGroup fileContentCanvasGroup;

    #endregion

    #region Awake, Start, On destroy 

    private void Awake()
    {
        vboInitializer = GetComponent<VboInitializer>();
        resourceDownloader = GetComponent<ResourceDownloader>();
    }

    /// <summary>
    /// Initializes the component, hiding the delete confirmation panel initially.
    /// </summary>
    private void Start()
    {
        if (deleteLocalVbookConfirm.gameObject.activeInHierarchy)
        {
            deleteLocalVbookConfirm.gameObject.SetActive(false);
        }

        deleteLocalVbookConfirm.localFileListGenerator = this;

        fileContentCanvasGroup = scrollViewContent.GetComponent<CanvasGroup>();

        poolingSystem.InitializePool(buttonPrefab, scrollViewContent.transform, initialSize: 0);
    }

    #endregion

    #region Local Paginazion

    /// <summary>
    /// Resets the pagination buttons to their initial state.
    /// </summary>
    public void ResetPaginationButton()
    {
        currentPage = 0; // Reset to the first page.
        UpdatePaginationButtons(currentPage, fileManagersDataSO.itemsPerPageForLocalVbooks, totalItems: 0); // Reset to no items.
    }

    #endregion

    #region Handle File Buttons

    /// <summary>
    /// Creates buttons for each local file stored in the database.
    /// </summary>
    public void GenerateFileButtons()
    {
        // Evita richieste multiple contemporanee
        if (isGeneratingButtons)
        {
            return;
        }

        isGeneratingButtons = true;

        ButtonsNotInteractable();

        // Destroy the existing buttons to clear the file list.
        foreach (Transform child in scrollViewContent.transform)
        {
            poolingSystem.ReturnObject(buttonPrefab, child.gameObject);
        }

        if (!DatabaseManager.CheckAndCreateDatabaseIfNeeded())
        {
            ResetPaginationButton();
            isGeneratingButtons = false;
            return;
        }

        int totalItems = DatabaseManager.GetTotalBooksCount();

        // edge case in which I have the last element for page, I deleted it and I need to go to the previous page
        // (or items were removed elsewhere): the page is kept within the last one before it is read
        currentPage = Math.Min(currentPage, Math.Max(Mathf.CeilToInt((float)totalItems / fileManagersDataSO.itemsPerPageForLocalVbooks) - 1, 0));

        var vbookList = DatabaseManager.GetVBooksOrdered(fileManagersDataSO.itemsPerPageForLocalVbooks, currentPage);

        // Create a new button for each .vbook file.
        foreach (var vbookInDB in vbookList)
        {
            // Instantiate the button prefab and set it as a child of the scroll view content.
            GameObject fileButton = poolingSystem.GetObjectInOrder(buttonPrefab);
            if (fileButton == null)
            {
                MyDebug.LogWarning("button is null in LocalFileListgenerator. Cannot continue generating buttons.");
                break;
            }

            // Find the text components within the newly instantiated button for displaying file info.
            LocalFileButton localFileButton = fileButton.GetComponentInChildren<LocalFileButton>(true);

            // Reference to VboInitializer used to create things inside the main vbo
            localFileButton.vboInitializer = vboInitializer;

            // Reference to LocalFileListGenerator used to create things inside the main vbo
            localFileButton.localFileListGenerator = this;

            // Set text for each element in the button.
            // titolo
            localFileButton.titleText.text = vbookInDB.Title;
            // autore
            localFileButton.authorText.text = vbookInDB.Author;
            // size
            localFileButton.sizeText.text = vbookInDB.Size;
            // versione
            localFileButton.versionText.text = vbookInDB.Version;

            // outline of button, for signaling the vbooks no valid
            localFileButton.outline.effectColor = vbookInDB.IsValid ? uIAppearanceDataSO.normalLocalVbookColor : uIAppearanceDataSO.invalidLocalVbookColor;

            // save the data for each button
            localFileButton.vbookInDB = vbookInDB;

            //Setta il manager del tooltip
            if (localFileButton.loadTooltipButton != null &&
            localFileButton.loadTooltipButton.tooltipManager == null)
            {
                localFileButton.loadTooltipButton.tooltipManager = tooltipManager;
            }

            if (localFileButton.deleteTooltipButton != null &&
            localFileButton.deleteTooltipButton.tooltipManager == null)
            {
                localFileButton.deleteTooltipButton.tooltipManager = tooltipManager;
            }
        }

        UpdatePaginationButtons(currentPage, fileManagersDataSO.itemsPerPageForLocalVbooks, totalItems);

    }

    #endregion

    #region Local Pagination Button Actions

    /// <summary>
    /// Shows the next page of local file buttons.
    /// </summary>
    public void ShowNextPage()
    {
        // Evita richieste multiple simultanee
        if (isGeneratingButtons)
        {
            return;
        }

        currentPage++;  // Increase page to the next.
        GenerateFileButtons();  // Refresh buttons to show the new page items.
    }

    /// <summary>
    /// Shows the previous page of local file buttons with bounds checking.
    /// </summary>
    public void ShowPreviousPage()
    {
        // Evita richieste multiple simultanee
        if (isGeneratingButtons)
        {
            return;
        }
        currentPage = Mathf.Max(currentPage - 1, 0);  // Decrease page number to the previous, prevent going below 0.
        GenerateFileButtons();  // Refresh buttons to show the new page items.
    }

    #endregion

    /// <summary>
    /// Rende il contenuto del file browser non interattivo
    /// </summary>
    private void ButtonsNotInteractable()
    {
        // Imposta i pulsanti di paginazione e il panel come non interattivi
        nextPageButton.interactable = false;
        previousPageButton.interactable = false;

        fileContentCanvasGroup.interactable = false;
    }

    /// <summary>
    /// Updates the visibility of pagination buttons based on the current page and total items.
    /// </summary>
    /// <param name="currentPage">Current page number.</param>
    /// <param name="itemsPerPage">Number of items displayed per page.</param>
    /// <param name="totalItems">Total number of items in the current view.</param>
    public void UpdatePaginationButtons(int currentPage, int itemsPerPage, int totalItems)
    {
        // Hide the local UI elements and exit if the API version is marked for hiding local pagination.
        if (aPIDataSO.shouldHideLocalPaginationForVersion)
        {
            if (localVbooksBottomUI.activeSelf)
            {
                localVbooksBottomUI.SetActive(false);
            }

            return;
        }

        // Ensure the local UI elements are visible.
        if (!localVbooksBottomUI.activeSelf)
        {
            localVbooksBottomUI.SetActive(true);
        }

        // Calculate the total number of pages available.
        int totalPages = Mathf.CeilToInt((float)totalItems / itemsPerPage);

        int displayedTotalPages = Math.Max(totalPages, 1);

        // Update the text to show the current page and total pages.
        currentPageText.text = (currentPage + 1).ToString() + "/" + displayedTotalPages.ToString();

        // Enable/disable the buttons based on whether the current page is the first or last page.
        previousPageButton.interactable = currentPage > 0;
        nextPageButton.interactable = currentPage < totalPages - 1;

        // reactivates the content of the panel
        fileContentCanvasGroup.interactable = true;

        // riposiziona la scroll view al top
        localFileScrollViewScrollRect.verticalNormalizedPosition = 1;

        isGeneratingButtons = false;
    }


    /// <summary>
    /// Toggles the visibility of the scroll view panel.
    /// </summary>
    public void ToggleScrollView()
    {
        // Toggle the active state of the scroll view panel.
        localFileBrowserPanel.SetActive(!localFileBrowserPanel.activeInHierarchy);
    }

    /// <summary>
    /// Opens the delete local vbook confirmation panel.
    /// </summary>
    public void OpenDeleteLocalVbookPanel(VbookInDB vbookInDB)
    {
        // Se è già aperto, non fare nulla (evitiamo un secondo click mentre è in corso)
        if (deleteLocalVbookConfirm.gameObject.activeInHierarchy)
            return;

        // Apre il file browser locale se non è attivo
        if (!localFileBrowserPanel.activeInHierarchy)
        {
            ToggleScrollView();
        }

        // Salva la vbook da cancellare
        deleteLocalVbookConfirm.vbookInDBToDelete = vbookInDB;
        deleteLocalVbookConfirm.vbookNameToDeletedText.text = vbookInDB.Title;

        // Mostra il pannello di conferma
        deleteLocalVbookConfirm.gameObject.SetActive(true);
    }

    /// <summary>
    /// Cancella il file .vbook datao in input e gestisce la paginazione
    /// </summary>
    /// <param name="vbookInDB">struttura dati contenenti le informazioni sul .vbook da cancellare</param>
    public void DeleteVboFile(VbookInDB vbookInDB)
    {
        string localPath = Path.Combine(Application.persistentDataPath, vbookInDB.Filename);

        // Verifica se il percorso è null o vuoto
        if (string.IsNullOrWhiteSpace(localPath))
        {
            MyDebug.LogWarning("Il percorso del file è nullo o vuoto.");
            UnityLogger.LogWithTimer(logFileBrowserText, "The file path is null or empty.", uIAppearanceDataSO.errorLogTextColor);
            return;
        }

        try
        {
            string vboFileNameNoExt = Path.GetFileNameWithoutExtension(localPath);

            // Define the temp folder path based on vboFileNameNoExt
            string tempFolderPath = Path.Combine(Application.persistentDataPath, "temp_" + vboFileNameNoExt);

            // Delete the temp folder if exists
            if (Directory.Exists(tempFolderPath) && resourceDownloader.DownloadingFileIsDifferent(tempFolderPath))
            {
                Directory.Delete(tempFolderPath, recursive: true);
                MyDebug.Log($"La cartella temporanea di '{vbookInDB.Title}' è stata cancellata con successo dal disco.");
                UnityLogger.LogWithTimer(logFileBrowserText, $"Temporary files for '{vbookInDB.Title}' have been successfully removed.", uIAppearanceDataSO.successLogTextColor);

                // Check and create database if needed, then delete the DB temp_files record
                if (DatabaseManager.CheckAndCreateDatabaseIfNeeded())
                {
                    DatabaseManager.DeleteTempVBook(vbookInDB.Id);
                }
            }

            // Verifica se il file esiste e cancellalo
            if (File.Exists(localPath))
            {
                File.Delete(localPath); // Cancella il file

                // Check and create database if needed, then delete the DB record
                if (DatabaseManager.CheckAndCreateDatabaseIfNeeded())
                {
                    DatabaseManager.DeleteVBook(vbookInDB.Id);
                }
                // Verifica se il file è stato realmente cancellato
                if (!File.Exists(localPath))
                {
                    MyDebug.Log($"Il file '{vbookInDB.Title}' è stato cancellato con successo.");
                    UnityLogger.LogWithTimer(logFileBrowserText, $"The file '{vbookInDB.Title}' has been successfully deleted.", uIAppearanceDataSO.successLogTextColor);

                    // Aggiorna la paginazione
                    if (DatabaseManager.CheckAndCreateDatabaseIfNeeded())
                    {
                        AdjustPageAfterDelete(DatabaseManager.GetTotalBooksCount());
                    }
                }
                else
                {
                    MyDebug.LogError($"Impossibile cancellare il file '{vbookInDB.Title}'.");
                    UnityLogger.LogWithTimer(logFileBrowserText, $"Failed to delete the file '{vbookInDB.Title}'.", uIAppearanceDataSO.errorLogTextColor);
                }
            }
            else
            {
                //delete data from db if file is not present in memory
                if (DatabaseManager.CheckAndCreateDatabaseIfNeeded())
                {
                    DatabaseManager.DeleteVBook(vbookInDB.Id);
                    AdjustPageAfterDelete(DatabaseManager.GetTotalBooksCount());
                }

                MyDebug.LogWarning($"'{vbookInDB.Title}' non esiste più.");
                UnityLogger.LogWithTimer(logFileBrowserText, $"The file '{vbookInDB.Title}' does not exist.", uIAppearanceDataSO.successLogTextColor);
            }
        }
        catch (Exception e)
        {
            MyDebug.LogWarning($"Errore durante la cancellazione del file o della cartella temporanea: {e.Message}");
            UnityLogger.LogWithTimer(logFileBrowserText, $"Error while deleting the file or temporary folder: An issue occurred.", uIAppearanceDataSO.errorLogTextColor);
        }
    }


    /// <summary>
    /// Adjusts the current page number if the last item on the current page is deleted.
    /// It checks if the current page is out of bounds after deletion and moves to the previous page if necessary.
    /// </summary>
    private void AdjustPageAfterDelete(int totalItems)
    {
        // Calcola il numero totale di pagine rimanenti
        int totalPages = Mathf.CeilToInt((float)totalItems / fileManagersDataSO.itemsPerPageForLocalVbooks);

        // Se la pagina corrente è oltre il nuovo numero di pagine, torna indietro di una pagina
        if (currentPage >= totalPages)
        {
            currentPage = Mathf.Max(totalPages - 1, 0);
        }

        // Rigenera la lista dei bottoni
        GenerateFileButtons();

        resourceDownloader.CallRefreshRemoteFilesIfIsLoggedIn();
    }
}
