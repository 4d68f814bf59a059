using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Priralio.VBook;
using TMPro;
using UnityEngine;

/// <summary>
/// Checks a stored vbook package against its database record, extracts it, decrypts the first .data
/// file and hands the parsed book to SceneManager.
/// </summary>
public class VboInitializer : MonoBehaviour
{
    [SerializeField] private FileManagersDataSO fileManagersDataSO;
    [SerializeField] private UIAppearanceDataSO uiAppearanceDataSO;

    private string extractPath; 
    private SceneManager sceneManager;
    private LocalFileListGenerator localFileListGenerator;
    private ResourceDownloader resourceDownloader;

    void Start()
    {        
        extractPath = Application.persistentDataPath;

        sceneManager = GetComponent<SceneManager>();
        localFileListGenerator = GetComponent<LocalFileListGenerator>();
        resourceDownloader = GetComponent<ResourceDownloader>();
    }

    /// <summary>
    /// async void, so exceptions here are not observed by callers. The loading UI is switched on,
    /// and every failure path below must switch it off again, either directly or through
    /// HandleInvalidVbook.
    /// </summary>
    public async void LoadNewVBO(VbookInDB vbookInDB)
    {
        // Ricostruisci il percorso assoluto usando il path della directory e il nome del file
        string zipPath = Path.Combine(Application.persistentDataPath, vbookInDB.Filename);

        if (zipPath.Equals(string.Empty) || GenericUtilities.isAppClosing) return;

        string zipFileNameWithoutExtension = Path.GetFileNameWithoutExtension(zipPath);

        string fullExtractedPath = Path.Combine(extractPath, zipFileNameWithoutExtension);

        // Skips reloading when this package is already the one extracted, unless SceneManager has
        // requested a fresh extraction.
        if (sceneManager.previousExtractedVboPath.Equals(fullExtractedPath) && !sceneManager.vboNeedToBeReExtracted) return;     

        SetUILoadingState(true);

        // Controlla se il database esiste, altrimenti crealo. Poi verifica se il Vbook è nel database
        if (!DatabaseManager.CheckAndCreateDatabaseIfNeeded() || DatabaseManager.GetVBookById(vbookInDB.Id) == null)
        {
            // Questa chiamata fa sì che la struttura di directory venga analizzata e i file locali vengano “riconnessi” al database, così vengono identificati correttamente come Vbook già installati anziché generiti dinamicamente (nel caso in cui DB non sia più disponibile)           
            localFileListGenerator.GenerateFileButtons();
            SetUILoadingState(false);            
            return;
        }

        // Calcola tutti i valori da confrontare con il database
        var crc32Task = FileUtilities.ComputeFileCRC32Async(vbookInDB.Filename);
        var fileSizeTask = FileUtilities.GetFileSizeAsync(vbookInDB.Filename);
        var timestampTask = FileUtilities.GetFileTimestampAsync(vbookInDB.Filename);

        // Attendi il completamento di tutte e tre le operazioni
        await Task.WhenAll(crc32Task, fileSizeTask, timestampTask);

        // Ottieni i risultati dopo il completamento
        uint currentCRC32 = crc32Task.Result;
        long currentFileSize = fileSizeTask.Result;
        long currentTimestamp = timestampTask.Result;

        // Ottieni i valori originali dal database
        uint originalCRC32 = await DatabaseManager.GetVBookFieldByIdAsync<uint>(vbookInDB.Id, v => v.CRC32);
        long originalFileSize = await DatabaseManager.GetVBookFieldByIdAsync<long>(vbookInDB.Id, v => v.FileSize);
        long originalTimestamp = await DatabaseManager.GetVBookFieldByIdAsync<long>(vbookInDB.Id, v => v.TimeStamp);        

        // Stops after the awaits if shutdown began meanwhile, which leaves the loading UI as it
        // is.
        if (GenericUtilities.isAppClosing) return; // Per evitare che il thread continui a lavorare dopo che l'app è stata chiusa

        // Controlla se almeno uno dei tre parametri è stato modificato UNITAMENTE allo stato di validità di questo Vbook
        if (!vbookInDB.IsValid || currentCRC32 != originalCRC32 || currentFileSize != originalFileSize || currentTimestamp != originalTimestamp)
        {
            // Gestisci il caso in cui il Vbook non è dichiarato come valido oppure CRC32 o file size siano stati modificati o il timestamp
            await HandleInvalidVbook(vbookInDB, fullExtractedPath);
            return;
        }

        // Se sei qui, il Vbook è dichiarato valido e il CRC32 della risorsa corrisponde a quello del Vbook locale (Quindi il Vbook locale non è fake con formato appositamente modificato)
        // Estrai il VBO se il checksum corrisponde
        bool unzipResult = await UnzipFileAsync(zipPath, fullExtractedPath);

        if(!unzipResult)
        {
            await HandleInvalidVbook(vbookInDB, fullExtractedPath);
            return;
        }

        sceneManager.extractedFolderPath = fullExtractedPath;
        sceneManager.currentVboInDB = vbookInDB;

        // The folder snapshot is taken right after extraction, before any rename.
        sceneManager.originalFolderData = await FileUtilities.GenerateFolderDataAsync(fullExtractedPath);        

        // Only the first .data file found is used, and the search order is not sorted.
        string firstDataFile = await FindFirstDataFileAsync(fullExtractedPath);

        if (!string.IsNullOrEmpty(firstDataFile))
        {
            // Se maskLocalFileName è attivo, rimpiazza il nome cartella con quello del primo .data
            //    Esempio: se firstDataFile punta a "...\SomeoldName\\pkg_001.data",
            //    spostiamo la cartella "SomeoldName" -> "pkg_001"
            if (fileManagersDataSO.maskLocalFileName)
            {
                firstDataFile = await RenameParentFolderIfNeededAsync(firstDataFile, fullExtractedPath, zipFileNameWithoutExtension);
            }

            if (GenericUtilities.isAppClosing) return;

            await ProcessDataFileAsync(firstDataFile, vbookInDB, fullExtractedPath);
        }
        else
        {
            MyDebug.LogWarning("No data file found in the extracted directory.");
            await HandleInvalidVbook(vbookInDB, fullExtractedPath);
        }        
    }

    /// <summary>
    /// Marks the record invalid in the database, tells the user, rebuilds the file list, clears the
    /// loading UI and refreshes the remote files.
    /// </summary>
    private void FinalizeInvalidVbookIssue(VbookInDB vbookInDB)
    {
        // Se sei qui il Vbook è risultato falso e non corrisponde, sul server, a quello richiesto oppure i blocchi in download all'interno della cartella temporanea risultano corrotti. 
        // Segna dunque il Vbook come non valido sul database
        DatabaseManager.UpdateVBookField(vbookInDB.Id, nameof(vbookInDB.IsValid), false);

        MyDebug.LogWarning("Fake vbook. The vbook the user want to open has something different from the one saved in db. Or The temp blocks downloaded were corrupted.");

        UnityLogger.LogWithTimer(sceneManager.logText, "Error: File of " + vbookInDB.Title + " seems modified or corrupted. Please download it again.", uiAppearanceDataSO.errorLogTextColor);

        localFileListGenerator.GenerateFileButtons();
        SetUILoadingState(false);

        // Dopo un VBOOK corrotto, per evitare installazioni successive di Vbook anch'esso corrotto, è più prudente, annullare le tasks in corso e fare un refresh dei file remoti
        resourceDownloader.CallRefreshRemoteFilesIfIsLoggedIn();
    }

    public void SetUILoadingState(bool state)
    {      
        sceneManager.SetLoadingBlockingPanel(state);
        sceneManager.SetLoadingAnimatedImage(state);
    }

    /// <summary>
    /// Moves the .data file's parent folder to fullExtractedPath/extractedFolderName and returns
    /// the file's new path. If the names already match, ignoring case, or the file lies in
    /// fullExtractedPath itself (a folder cannot move into its own subfolder), nothing is moved.
    /// </summary>
    private async Task<string> RenameParentFolderIfNeededAsync(string firstDataFile, string fullExtractedPath, string extractedFolderName)
    {
        return await Task.Run(() =>
        {
            string currentParentDir = Directory.GetParent(firstDataFile).FullName;
            // Ricostruisci la cartella corrente di extraction “padre”
            string extractedDirName = Path.Combine(fullExtractedPath, extractedFolderName);

            // Confronta i valori in ingresso
            if (!currentParentDir.Equals(extractedDirName, StringComparison.OrdinalIgnoreCase) && !currentParentDir.Equals(Path.GetFullPath(fullExtractedPath), StringComparison.OrdinalIgnoreCase))
            {
                // Sposta la cartella corrente in quella nominata come nel file .data
                Directory.Move(currentParentDir, extractedDirName);
                // Aggiorna il path del file .data
                firstDataFile = Path.Combine(extractedDirName, Path.GetFileName(firstDataFile));
            }
            return firstDataFile;
        });
    }    

    /// <summary>
    /// Deletes the extracted folder, then waits up to 10 retries of 50 each for the deletion to
    /// finish before flagging the package.
    /// </summary>
    private async Task HandleInvalidVbook(VbookInDB vbookInDB, string fullExtractedPath)
    {
        // Cancella la directory temporanea dove è stato estratto il file fake       
        bool successDeleteWithRetries = false;
        if (Directory.Exists(fullExtractedPath))
        {
            try
            {
                Directory.Delete(fullExtractedPath, true);

                successDeleteWithRetries = await FileUtilities.WaitUntilFileOrDirectoryIsDeleted(fullExtractedPath, 10, 50);
            }
            catch (Exception ex)
            {
                // A folder that cannot be removed does not keep the package from being flagged.
                MyDebug.LogWarning("the extracted path could not be deleted: " + ex.Message);
            }
        }

        if (successDeleteWithRetries) 
        {
            MyDebug.LogWarning("the extracted path was deleted.");
        }

        FinalizeInvalidVbookIssue(vbookInDB);
    }

    /// <summary>
    /// Always starts from an empty folder, because ExtractToDirectory throws when a target file
    /// already exists. Every error returns false.
    /// </summary>
    private async Task<bool> UnzipFileAsync(string zipPath, string extractPath)
    {
        try
        {
            // Controlla se la directory di estrazione esiste, altrimenti crea o puliscine il contenuto
            if (!Directory.Exists(extractPath))
            {
                Directory.CreateDirectory(extractPath);
            }
            else
            {
                Directory.Delete(extractPath, true);  // Cancella la directory e il suo contenuto
                Directory.CreateDirectory(extractPath);  // Ricrea la directory vuota
            }

            // Estrai il file .zip
            await Task.Run(() => ZipFile.ExtractToDirectory(zipPath, extractPath));
            return true;
        }
        catch (IOException ioEx)
        {
            MyDebug.LogWarning("IO Exception: " + ioEx.Message);
            return false;
        }
        catch (UnauthorizedAccessException uaEx)
        {
            MyDebug.LogWarning("Unauthorized Access Exception: " + uaEx.Message);
            return false;
        }
        catch (Exception ex)
        {
            MyDebug.LogWarning("General Exception: " + ex.Message);
            return false;
        }
    }

    private async Task<string> FindFirstDataFileAsync(string directoryPath)
    {
        try
        {
            string[] files = await Task.Run(() => Directory.GetFiles(directoryPath, "*.data", SearchOption.AllDirectories));
            if (files.Length > 0) return files[0];
        }
        catch (Exception ex)
        {
            MyDebug.LogWarning("Error while searching for .data files: " + ex.Message);
        }
        return null;
    }

    private async Task ProcessDataFileAsync(string dataFilePath, VbookInDB vbookInDB, string fullExtractedPath)
    {
        try
        {
            byte[] decryptedBytes = await FileDecryptor.DecryptFileToMemoryAsync(dataFilePath, KeyManager.GetDeoffuskedFileKey(), KeyManager.GetDeoffuskedFileIv());

            if (decryptedBytes.Length > 0)
            {
                string jsonText = Encoding.UTF8.GetString(decryptedBytes);

                // Se il Path di un precedente Vbook caricato non equivale ad un altro Path prima di caricare un'altro Vbook salva la scena attuale del precedente
                if (!sceneManager.previousExtractedVboPath.Equals(string.Empty))
                {
                    sceneManager.SaveSceneNumber();
                }

                // Ottieni il percorso della cartella che contiene il file .data (NON il file .data stesso)
                sceneManager.extractionJsonPath = Path.GetDirectoryName(dataFilePath);

                sceneManager.vbook = JsonUtility.FromJson<VBookModel>(jsonText); // Deserialize the JSON
                sceneManager.vbookInDB = vbookInDB;
                sceneManager.numberOfScenes = sceneManager.vbook.data.vbookScenes.Count;
                sceneManager.currentSceneIndex = 0;
                sceneManager.vboTitleText.text = sceneManager.vbook.vbookTitle;

                MyDebug.Log("JSON file loaded successfully.");                

                if (!sceneManager.vboNeedToBeReExtracted)
                {
                    // Se quello appena installato non è "ridondante", per evitare troppa ridondanza, cancella solo il precedente Vbook estratto
                    // Es: se clicco su di un vbook gia estratto che in pratica ho solo spostato (e se loo non lo cancello lo informo prima di estrarlo), non lo cancello
                    await sceneManager.DeletePreviousExtractedVBOAsync();
                }

                sceneManager.vboNeedToBeReExtracted = false;
                // Set only after a successful parse, so the early-return check in LoadNewVBO
                // matches only fully loaded packages.
                sceneManager.previousExtractedVboPath = fullExtractedPath;

                // Started by name, so renaming the method breaks this silently.
                StartCoroutine("WaitAFrameAndProcessScene");
            }
            else
            {
                // An empty decryption result is a failure like any other.
                await HandleInvalidVbook(vbookInDB, fullExtractedPath);
            }
        }
        catch (Exception ex)
        {
            // During shutdown, errors are ignored and the package is not flagged.
            if (!GenericUtilities.isAppClosing)
            {
                MyDebug.LogWarning("Error during decryption: " + ex.Message);
                await HandleInvalidVbook(vbookInDB, fullExtractedPath);
            }
        }
    }

    /// <summary>
    /// Waits for the end of the frame so that the new title and state are applied before the first
    /// scene loads.
    /// </summary>
    private IEnumerator WaitAFrameAndProcessScene()
    {
        yield return new WaitForEndOfFrame();
        sceneManager.LoadFirstScene(false);
    }
}
