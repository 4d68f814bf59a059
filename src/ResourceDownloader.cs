using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// Lists the user's remote vbooks and downloads one in byte-range blocks into a temp directory
/// under persistentDataPath. The blocks can be resumed after a pause. They are then joined into the
/// final file, the hash is checked and the book is recorded in the database. Only one download is
/// tracked at a time, through currentTempDirectory and the two state flags.
/// </summary>
public class ResourceDownloader : MonoBehaviour
{
    public GameObject remoteFileScrollViewContent;
    public GameObject buttonPrefab;

    public GameObject reWriteLocalFilePanel;

    public TMP_Text downloadText;
    public TMP_Text progressDownloadText;
    public TMP_Text logText;

    public Slider progressBar;

    public Button overwriteButton;
    public Button cancelButton;

    [SerializeField] private FileManagersDataSO fileManagersDataSO;
    [SerializeField] private APIDataSO apidataSO;
    [SerializeField] private UIAppearanceDataSO uiAppearanceDataSO;

    [SerializeField] private PoolingSystem poolingSystem;
    [SerializeField] private TooltipManager tooltipManager;
    [SerializeField] private GetUserVBooksController getUserVBooksController;

    [SerializeField] private CanvasGroup downloadbuttonsContainerCanvasGroup;

    private GameObject progressBarPanel;
    private LocalFileListGenerator localFileListGenerator;
    private RemoteUserVbookBook pendingRemoteVbook;

    private string pendingFinalFilePath;
    private string currentTempDirectory;

    /// <summary>
    /// Set by CancelDownload, PauseDownload and HandleDownloadError. Once true, further pause or
    /// error handling is ignored until the next DownloadAndSaveFile resets it.
    /// </summary>
    private bool isDownloadCancelled = false;
    private bool isDownloading = false;

    private TMP_Text rewritePanelText;

    void Awake()
    {
        localFileListGenerator = GetComponent<LocalFileListGenerator>();
    }

    void Start()
    {
        // If min exceeds max, Start returns before the overwrite and cancel listeners are attached
        // and before the pool is built. Clamping the block size later would be meaningless with
        // these bounds.
        if(fileManagersDataSO.downloaderDataSO.blockSizeMinMB > fileManagersDataSO.downloaderDataSO.blockSizeMaxMB)
        {
            MyDebug.LogError("Il minimo Block Size non può essere maggiore del massimo Block Size!");
            return;
        }
        else
        {
            rewritePanelText = reWriteLocalFilePanel.GetComponentInChildren<TMP_Text>();

            if (fileManagersDataSO.downloaderDataSO.useProgressBarPanel)
            {
                progressBarPanel = progressBar.transform.parent.gameObject;
            }

            OnOffProgressBar(false);
            overwriteButton.onClick.AddListener(OnOverwriteConfirmed);
            cancelButton.onClick.AddListener(OnCancelOverwrite);
            // The pool is sized to one page of remote vbooks, so GenerateFileButtons is expected
            // to receive at most that many items.
            poolingSystem.InitializePool(buttonPrefab, remoteFileScrollViewContent.transform, apidataSO.itemsPerPageForRemoteVbook);
        }
    }

    public void GenerateFileButtons(List<RemoteUserVbookBook> listOfRemoteVbooks)
    {
        // Every child currently shown goes back to the pool first, so a refresh never leaves
        // buttons from the previous page.
        foreach (Transform child in remoteFileScrollViewContent.transform)
        {
            poolingSystem.ReturnObject(buttonPrefab, child.gameObject);
        }

        for (int i = 0; i < listOfRemoteVbooks.Count; i++)
        {
            RemoteUserVbookBook remoteUserVbookBook = listOfRemoteVbooks[i];

            string urlFile = remoteUserVbookBook.urlFile;
            string title = remoteUserVbookBook.title;

            GameObject fileButtonObj = poolingSystem.GetObjectInOrder(buttonPrefab, null);
            RemoteFileButton remoteFileButton = fileButtonObj.GetComponent<RemoteFileButton>();
            remoteFileButton.remoteUserVbookBook = remoteUserVbookBook;
            remoteFileButton.resourceDownloader = this;
            remoteFileButton.titleText.text = title;
            remoteFileButton.authorText.text = remoteUserVbookBook.author;
            remoteFileButton.sizeText.text = remoteUserVbookBook.sizeFile;
            remoteFileButton.versionText.text = remoteUserVbookBook.versionFile;

            // The same URL always maps to the same local path. The temp directory name is built
            // from this path, which is what lets a later session find and resume the same blocks.
            remoteFileButton.finalLocalFilePath = CalculateLocalFilePathFromUrl(urlFile);

            if (remoteFileButton.tooltipButton != null && remoteFileButton.tooltipButton.tooltipManager == null)
            {
                remoteFileButton.tooltipButton.tooltipManager = tooltipManager;
            }

            // If the database cannot be opened, the button keeps whatever outline and label it had
            // when it was last pooled.
            if (DatabaseManager.CheckAndCreateDatabaseIfNeeded())
            {
                VbookInDB vbookInDB = DatabaseManager.GetVBookById(remoteUserVbookBook.id);

                if (vbookInDB != null)
                {
                    //check if local file is valid
                    if (!vbookInDB.IsValid)
                    {
                        remoteFileButton.SetRemoteButtonOutLineColour(uiAppearanceDataSO.invalidLocalFile_RemoteOutlineColor);
                    }
                    else
                    {
                        remoteFileButton.SetRemoteButtonOutLineColour(uiAppearanceDataSO.validLocalFile_RemoteOutlineColor);
                    }

                    //Check if remote file version is newer
                    if (StringUtilities.IsNewerVersion(vbookInDB.Version, remoteUserVbookBook.versionFile))
                    {
                        if (!remoteFileButton.newLabel.activeInHierarchy)
                        {
                            remoteFileButton.newLabel.SetActive(true);
                        }

                        remoteFileButton.SetRemoteButtonOutLineColour(uiAppearanceDataSO.newVersion_RemoteOutlineColor);
                    }
                    else
                    {
                        if (remoteFileButton.newLabel.activeInHierarchy)
                        {
                            remoteFileButton.newLabel.SetActive(false);
                        }
                    }
                }
                else
                {
                    remoteFileButton.SetRemoteButtonOutLineColour(uiAppearanceDataSO.noLocalFile_RemoteOutlineColor);

                    if (remoteFileButton.newLabel.activeInHierarchy)
                    {
                        remoteFileButton.newLabel.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This call also always hides the overwrite panel. Showing or hiding the progress bar
    /// therefore never leaves both panels visible.
    /// </summary>
    private void OnOffProgressBar(bool active)
    {
        if (fileManagersDataSO.downloaderDataSO.useProgressBarPanel)
        {
            progressBar.gameObject.SetActive(active);
            progressBarPanel.SetActive(active);
        }
        else
        {
            progressBar.gameObject.SetActive(active);
        }

        reWriteLocalFilePanel.SetActive(false);
    }

    /// <summary>
    /// The version-specific message is used only when both title and newVersion are given.
    /// Otherwise the panel shows the generic "already exists" text.
    /// </summary>
    public void OnOffPanelRewrite(bool active, string title = "", string newVersion = "")
    {
        reWriteLocalFilePanel.SetActive(active);
        progressBar.gameObject.SetActive(false);

        if (active && !title.Equals(string.Empty) && !newVersion.Equals(string.Empty))
        {
            rewritePanelText.text = "You have an older version of \n" + title + ". \nOverwrite it with the new version " + newVersion + "?";
        }
        else if (active)
        {
            rewritePanelText.text = "This vbook already exists.\nDo you want to overwrite it?";
        }

        if (fileManagersDataSO.downloaderDataSO.useProgressBarPanel)
        {
            progressBarPanel.SetActive(active);
        }
    }

    /// <summary>
    /// The file name is taken from the last segment of the URL. With maskUrlFileName set, the
    /// masked name is used, and the database and temp directory names follow it.
    /// </summary>
    string CalculateLocalFilePathFromUrl(string resourceUrl)
    {
        string fileName = Path.GetFileName(resourceUrl);

        if (fileManagersDataSO.maskUrlFileName)
            fileName = FileUtilities.MaskFileName(fileName, true);

        // Determine the final storage path
        string localFilePath = Path.Combine(Application.persistentDataPath, fileName);

        return localFilePath;
    }

    /// <summary>
    /// Starts the download process for the specified file, handling database validation and file overwrite checks.
    /// If the file already exists and is valid, prompts for overwrite unless it's the same version.
    /// </summary>
    /// <param name="remoteUserVbookBook">Metadata about the remote Vbook.</param>
    /// <param name="filePath">Local path where the downloaded file will be saved.</param>
    public void DownloadFile(RemoteUserVbookBook remoteUserVbookBook, string filePath)
    {
        logText.text = string.Empty;
        

        if (!DatabaseManager.CheckAndCreateDatabaseIfNeeded())
        {
            MyDebug.LogWarning("Database non valido");
            UnityLogger.LogWithTimer(logText, "Invalid book storage. Cannot download the file.", uiAppearanceDataSO.errorLogTextColor);
            return;
        }

        //If the file already exists and has been downloaded successfully and also there is a relative db record, ask if the client want to overwrite the file
        if (File.Exists(filePath) && DatabaseManager.FileNameExistsInDB(Path.GetFileName(filePath)))
        {
            // The pending values are kept so that OnOverwriteConfirmed can start the same download
            // later from the panel button.
            pendingRemoteVbook = remoteUserVbookBook;
            pendingFinalFilePath = filePath;

            // With equal versions the generic prompt is shown. With a different version the prompt
            // names the new version.
            if (DatabaseManager.GetVBookById(remoteUserVbookBook.id).Version.Equals(remoteUserVbookBook.versionFile))
            {
                UnityLogger.LogWithTimer(logText, remoteUserVbookBook.title + " already exists.", uiAppearanceDataSO.warningLogTextColor);
                OnOffPanelRewrite(true);
            }
            else
            {
                OnOffPanelRewrite(true, remoteUserVbookBook.title, remoteUserVbookBook.versionFile);
            }
            return;
        }

        StartCoroutine(DownloadAndSaveFile(remoteUserVbookBook, filePath));
    }

    void OnOverwriteConfirmed()
    {
        OnOffPanelRewrite(false);

        // If the panel is confirmed before any prompt has set a pending book, nothing starts.
        if (pendingRemoteVbook != null)
        {
            StartCoroutine(DownloadAndSaveFile(pendingRemoteVbook, pendingFinalFilePath));
        }
    }

    void OnCancelOverwrite()
    {
        OnOffPanelRewrite(false);
        UnityLogger.LogWithTimer(logText, "Download cancelled", uiAppearanceDataSO.normalLogTextColor);
    }

    /// <summary>
    /// Cancelling only sets the flag. The download loop sees it before the next block request, then
    /// deletes the temp directory and its record. A block already in flight is still written first.
    /// </summary>
    public void CancelDownload()
    {
        if (!isDownloading || isDownloadCancelled)
        {
            return;
        }

        isDownloadCancelled = true;
        isDownloading = false;
    }

    /// <summary>
    /// Pauses an ongoing download and logs progress information.
    /// </summary>
    public void PauseDownload()
    {
        // Return if not currently downloading or if the download was already cancelled
        if (!isDownloading || isDownloadCancelled)
        {
            return;
        }

        // Mark the download as cancelled
        isDownloadCancelled = true;

        // Stop all active coroutines related to the download
        StopAllCoroutines();

        // Hide the progress bar in the UI
        OnOffProgressBar(false);

        int blockCount = 0;

        // Check if the database is valid and accessible
        if (!DatabaseManager.CheckAndCreateDatabaseIfNeeded())
        {
            isDownloading = false;
            return;
        }

        // Check if the temporary download directory exists
        if (Directory.Exists(currentTempDirectory))
        {
            TempVbookInDB tempVbookInDB = DatabaseManager.GetTempVBookByTempDirectoryPath(currentTempDirectory);
            long unixTimeSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            if (tempVbookInDB != null)
            {
                // Update the TimeStamp field with the current time
                DatabaseManager.UpdateTempVBookField(tempVbookInDB.Id, "TimeStamp", unixTimeSeconds);
            }

            // Count the number of downloaded block files
            blockCount = Directory.GetFiles(currentTempDirectory, "block_*").Length;
        }

        // Log information about the paused download
        MyDebug.Log(string.Format("Download stopped. {0} temporary blocks saved.", blockCount));
        UnityLogger.LogWithTimer(
            logText,
            string.Format("Download stopped. {0} temporary files saved.", blockCount),
            uiAppearanceDataSO.normalLogTextColor
        );

        // Mark the system as no longer downloading
        isDownloading = false;
    }

    /// <summary>
    /// Downloads a file from a remote server in chunks and saves it locally.
    /// </summary>
    /// <param name="remoteUserVbookBook">An object containing metadata about the remote file to download.</param>
    /// <param name="finalFilePath">The local path where the final merged file will be saved.</param>
    public IEnumerator DownloadAndSaveFile(RemoteUserVbookBook remoteUserVbookBook, string finalFilePath)
    {
        // Initialize download state
        isDownloadCancelled = false;
        isDownloading = true;
        downloadbuttonsContainerCanvasGroup.interactable = true;

        // Validate URL
        if (string.IsNullOrEmpty(remoteUserVbookBook.urlFile))
        {
            MyDebug.LogWarning("URL not specified.");
            UnityLogger.LogWithTimer(logText, "URL not specified.", uiAppearanceDataSO.errorLogTextColor);
            yield break;
        }

        // Prepare local temporary directory
        string tempRemoteVBookIdName = Path.GetFileNameWithoutExtension(finalFilePath);

        // The temp directory name is derived from the final file name, so the same book always
        // reuses the same directory. For example, a file named x.vb gives temp_x.
        currentTempDirectory = Path.Combine(Application.persistentDataPath, "temp_" + tempRemoteVBookIdName);

        bool tempDirectoryAlreadyExists = Directory.Exists(currentTempDirectory);
        int blockCount = 0;

        if (!DatabaseManager.CheckAndCreateDatabaseIfNeeded())
        {
            yield break;
        }

        TempVbookInDB tempVbookInDB = DatabaseManager.GetTempVBookById(remoteUserVbookBook.id);

        int remoteVbookId = remoteUserVbookBook.id;
        int jsonId = remoteUserVbookBook.projectId;
        string remoteTempVbookVersion = remoteUserVbookBook.versionFile;
        string tempDirectory = currentTempDirectory;
        long unix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // Check if a previous temp directory exists (to resume download)
        if (tempDirectoryAlreadyExists)
        {
            if (tempVbookInDB == null)
            {
                DatabaseManager.InsertTempVBook(remoteVbookId, jsonId, remoteTempVbookVersion, tempDirectory, unix);
            }
            else
            {
                //If the new record has a different version number
                // => discard the previous version as it is no longer compatible with this new download
                if (!tempVbookInDB.TempDataVersion.Equals(remoteTempVbookVersion))
                {
                    Directory.Delete(currentTempDirectory, true);
                    //WaitUntil to guarantee that the dir is deleted
                    yield return new WaitUntil(() => !Directory.Exists(currentTempDirectory));
                    Directory.CreateDirectory(currentTempDirectory);
                    DatabaseManager.UpdateTempVBookField(remoteVbookId, "TempDataVersion", remoteTempVbookVersion);
                }
            }

            // Count already downloaded blocks
            string[] existingBlocks = Directory.GetFiles(currentTempDirectory, "block_*");
            // Resuming assumes block_0 to block_(n-1) exist without gaps. The next block written
            // is block_n.
            blockCount = existingBlocks.Length;
            MyDebug.Log($"Trovati {blockCount} blocchi temporanei. Riprendendo il download...");
        }
        else
        {
            Directory.CreateDirectory(currentTempDirectory);

            if (tempVbookInDB == null)
            {
                DatabaseManager.InsertTempVBook(remoteVbookId, jsonId, remoteTempVbookVersion, tempDirectory, unix);
            }
            else
            {
                DatabaseManager.UpdateTempVBookField(remoteVbookId, "TempDataVersion", remoteTempVbookVersion);
            }
        }

        // Configure block size (min-max) and boundaries
        int blockSizeMin = fileManagersDataSO.downloaderDataSO.blockSizeMinMB * 1024 * 1024;
        int blockSizeMax = fileManagersDataSO.downloaderDataSO.blockSizeMaxMB * 1024 * 1024;

        int blockSize = blockSizeMin;
        // The resume offset is the block count times the block size. It is correct only if the
        // block size matches the one used when those blocks were written. That holds when the
        // settings and the file length are unchanged, because the size is recomputed below from
        // those alone.
        long totalBytesDownloaded = blockCount * blockSize;  // Resume from previous blocks
        long fileLength = 0;
        int totalBlockCount = 0;
        float percentageFactor = 1.0f;
        progressBar.value = 0;
        OnOffProgressBar(true);

        // HEAD request to obtain file size
        using (UnityWebRequest headRequest = UnityWebRequest.Head(remoteUserVbookBook.urlFile))
        {
            yield return headRequest.SendWebRequest();

            if (headRequest.result == UnityWebRequest.Result.Success)
            {
                // This throws if the server sends no Content-Length. The download depends on the
                // HEAD response reporting the full size.
                fileLength = long.Parse(headRequest.GetResponseHeader("Content-Length"));

                downloadText.text = $"'{remoteUserVbookBook.title}' \n<size=12><color=black> Version: {remoteUserVbookBook.versionFile}</color></size> \n<size=9><color=black>is downloading...</color></size>";

                // Adjust block size based on the file length
                if (fileManagersDataSO.downloaderDataSO.useBlockSizeMinOnly)
                    totalBytesDownloaded = blockCount * blockSize;
                else
                {
                    // As an example, take a 50 MB file (52,428,800 bytes) with a percentage of
                    // 0.05, a 1 MB minimum and a 4 MB maximum. That gives 2,621,440 bytes per
                    // block. totalBlockCount is then ceil(52,428,800 / 2,621,440) = 20.
                    blockSize = Math.Clamp((int)(fileLength * fileManagersDataSO.downloaderDataSO.blockSizePercentage), blockSizeMin, blockSizeMax);
                    totalBytesDownloaded = blockCount * blockSize;  // Resume from previous blocks
                }

                // Calculate total block count
                totalBlockCount = Mathf.CeilToInt((float)fileLength / blockSize);
                if (fileManagersDataSO.downloaderDataSO.downloadUsingPercentage)
                    percentageFactor = 1.0f / totalBlockCount;

                progressDownloadText.text = "Calculating download progress...";
            }
            else
            {
                MyDebug.LogWarning("Failed to fetch file info: " + headRequest.error);
                UnityLogger.LogWithTimer(logText, "Failed to fetch file info: " + headRequest.error, uiAppearanceDataSO.errorLogTextColor);

                // Temp blocks from an earlier session are kept. The directory is removed only if
                // it holds no blocks.
                CheckAndClearTempDirIfEmpty(remoteVbookId);
                isDownloading = false;
                yield break;
            }
        }

        // Download loop
        while (totalBytesDownloaded < fileLength)
        {
            // User cancellation check
            if (isDownloadCancelled)
            {
                CleanUpTempDirectory(remoteUserVbookBook.id);
                OnOffProgressBar(false);
                UnityLogger.LogWithTimer(logText, "Download has been cancelled and its temporary files cleared.", uiAppearanceDataSO.normalLogTextColor);
                yield break;
            }

            long rangeStart = totalBytesDownloaded;
            // HTTP ranges are inclusive at both ends. For example, with blocks of 2,621,440 bytes
            // the first request is bytes=0-2621439. The last range is cut short at fileLength-1.
            long rangeEnd = Math.Min(rangeStart + blockSize - 1, fileLength - 1);

            // GET request specifying byte range
            using (UnityWebRequest request = UnityWebRequest.Get(remoteUserVbookBook.urlFile))
            {
                request.SetRequestHeader("Range", $"bytes={rangeStart}-{rangeEnd}");
                // The request is not yielded on directly, so the loop below can enforce its own
                // timeout.
                request.SendWebRequest();

                float timeout = fileManagersDataSO.downloaderDataSO.timeoutInSeconds;
                float elapsedTime = 0;

                // Wait until the request completes or times out
                while (!request.isDone)
                {
                    progressBar.value = (float)totalBytesDownloaded / fileLength;
                    // The timeout counts frame time, so it measures time since this block was
                    // requested, not total download time.
                    elapsedTime += Time.deltaTime;

                    if (elapsedTime >= timeout)
                    {
                        string errorMsg = $"Timeout while downloading block {blockCount}: No response from server.";
                        HandleDownloadError(errorMsg, remoteVbookId);
                        yield break;
                    }

                    yield return null;
                }

                if (request.result == UnityWebRequest.Result.Success)
                {
                    byte[] data = request.downloadHandler.data;

                    // Save the chunk as a temporary block
                    string tempBlockFilePath = Path.Combine(currentTempDirectory, $"block_{blockCount}");

                    try
                    {
                        // FileMode.Create replaces a partial block with the same index left by an
                        // interrupted write.
                        using (FileStream fs = new FileStream(tempBlockFilePath, FileMode.Create, FileAccess.Write))
                        {
                            fs.Write(data, 0, data.Length);
                        }

                        // The offset advances by the bytes actually received. If a server ignores
                        // the Range header and returns the whole file, the loop ends after one
                        // block.
                        totalBytesDownloaded += data.Length;
                        blockCount++;

                        if (fileManagersDataSO.downloaderDataSO.downloadUsingPercentage)
                        {
                            float downloadPercentage = (blockCount * percentageFactor) * 100;
                            progressDownloadText.text = $"{downloadPercentage:F2}%";
                        }
                        else
                        {
                            progressDownloadText.text = $"{blockCount} / {totalBlockCount}";
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        string errorMsg = $"Permission error while writing block {blockCount}.";
                        HandleDownloadError(errorMsg, remoteVbookId);
                        yield break;
                    }
                    catch (OutOfMemoryException)
                    {
                        string errorMsg = $"Out of RAM memory while writing block {blockCount}.";
                        HandleDownloadError(errorMsg, remoteVbookId);
                        yield break;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        string errorMsg = $"Directory not found while writing block {blockCount}.";
                        HandleDownloadError(errorMsg, remoteVbookId);
                        yield break;
                    }
                    catch (IOException)
                    {
                        string errorMsg = $"I/O error while writing block {blockCount}. ";
                        HandleDownloadError(errorMsg, remoteVbookId);
                        yield break;
                    }
                    catch (Exception)
                    {
                        string errorMsg = $"Unexpected error while writing block {blockCount}.";
                        HandleDownloadError(errorMsg, remoteVbookId);
                        yield break;
                    }
                }
                else
                {
                    string errorMsg = "File download error: " + request.error;
                    HandleDownloadError(errorMsg, remoteVbookId);
                    yield break;
                }
            }
        }

        // Full download complete, now merge temporary blocks into the final file
        var errorHandlerSource = new TaskCompletionSource<(string error, MergeErrorType errorType)>();

        var mergeTask = MergeTempFilesAsync(
            finalFilePath,
            blockCount,
            currentTempDirectory,
            remoteUserVbookBook,
            (errorMsg, errorType) =>
            {
                // The callback runs at most once, because each catch in MergeTempFilesAsync is
                // terminal.
                errorHandlerSource.SetResult((errorMsg, errorType));
            });

        // Wait until mergeTask finished
        yield return new WaitUntil(() => mergeTask.IsCompleted);
        if (errorHandlerSource.Task.IsCompletedSuccessfully)
        {
            (string errorMsg, MergeErrorType errorType) = errorHandlerSource.Task.Result;

            if (!string.IsNullOrEmpty(errorMsg))
            {
                // After an I/O or directory failure the partially written final file is not
                // trusted, so it is removed together with any remaining blocks.
                if ((errorType == MergeErrorType.IOError || errorType == MergeErrorType.DirectoryNotFound) && File.Exists(finalFilePath))
                {
                    File.Delete(finalFilePath);
                    CleanUpTempDirectory(remoteUserVbookBook.id);
                    HandleDownloadError(remoteUserVbookBook.title + " and temp files were deleted: " + errorMsg, remoteVbookId);
                }
                else
                {
                    HandleDownloadError(errorType.ToString() + " : " + errorMsg, remoteVbookId);
                }

                
            }
            else
            {
                MyDebug.Log("File merged successfully.");
            }
        }
        else if (mergeTask.Exception != null)
        {
            MyDebug.LogWarning("Unexpected error in file merge: " + mergeTask.Exception.Message);
            HandleDownloadError("Unexpected error during file merging.", remoteVbookId);
        }


        progressBar.value = 1;
        OnOffProgressBar(false);

        isDownloading = false;
    }

    /// <summary>
    /// Merges temporary block files into a final output file asynchronously.
    /// 
    /// Details of behavior:
    /// - Writes all blocks in sequence to finalFilePath.
    /// - Deletes each temporary block after writing.
    /// - Deletes the temporary directory after merging.
    /// - Calls DatabaseManager.InsertVBook or UpdateVBook depending on DB state.
    /// - Uses errorHandler to report any merge issues (e.g. permission, I/O, etc.).
    /// </summary>
    /// <param name="finalFilePath">Path to the final output file.</param>
    /// <param name="blockCount">Number of temporary block files to process.</param>
    /// <param name="currentTempDirectory">Directory containing the temporary block files.</param>
    /// <param name="remoteUserVbookBook">Object with metadata about the remote file (ID, title, size, version, etc.).</param>
    /// <param name="errorHandler">Callback for handling merge-related errors (type and message).</param>
    /// <returns>A task representing the asynchronous merge operation.</returns>
    private async Task MergeTempFilesAsync(string finalFilePath, int blockCount, string currentTempDirectory, RemoteUserVbookBook remoteUserVbookBook, System.Action<string, MergeErrorType> errorHandler)
    {
        try
        {
            // The download buttons stay disabled until the next DownloadAndSaveFile re-enables
            // them. Pausing during the merge is thus blocked at the UI.
            downloadbuttonsContainerCanvasGroup.interactable = false;

            progressDownloadText.text = "100%\n Completing process, do not close the app.";

            // Merge temporary blocks into final file
            using (FileStream finalStream = new FileStream(finalFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                for (int i = 0; i < blockCount; i++)
                {
                    string tempBlockFilePath = Path.Combine(currentTempDirectory, $"block_{i}");
                    byte[] blockData = await File.ReadAllBytesAsync(tempBlockFilePath);
                    await finalStream.WriteAsync(blockData, 0, blockData.Length);

                    // Cleanup temp block immediately after writing
                    File.Delete(tempBlockFilePath);
                }
            }

            // Delete the temp directory once all blocks are processed
            Directory.Delete(currentTempDirectory);
            currentTempDirectory = null;

            if (!DatabaseManager.CheckAndCreateDatabaseIfNeeded())
            {
                progressDownloadText.text = string.Empty;
                MyDebug.LogWarning("Invalid database. Cannot insert data file in it. Try again or restart.");

                localFileListGenerator.GenerateFileButtons();
                CallRefreshRemoteFilesIfIsLoggedIn();
                return;
            }

            // The temp record is dropped before the hash check. A corrupted result therefore
            // starts a fresh download next time instead of resuming.
            DatabaseManager.DeleteTempVBook(remoteUserVbookBook.id);

            // The hash covers the whole merged file and must equal the server's hashFile exactly.
            if (!(await FileUtilities.ComputeFileHashAsync(finalFilePath)).Equals(remoteUserVbookBook.hashFile))
            {
                await FileUtilities.WaitUntilFileOrDirectoryIsDeleted(finalFilePath, 10, 50);

                // The book's record is also removed, so the list no longer shows the corrupted
                // file as a local copy.
                DatabaseManager.DeleteVBook(remoteUserVbookBook.id);

                localFileListGenerator.GenerateFileButtons();
                CallRefreshRemoteFilesIfIsLoggedIn();

                UnityLogger.LogWithTimer(logText, "Download of " + remoteUserVbookBook.title + " was corrupted. File deleted, please retry.", uiAppearanceDataSO.errorLogTextColor);
                return;
            }

            //Insert or update db table
            int id = remoteUserVbookBook.id;
            int jsonId = remoteUserVbookBook.projectId;
            string title = remoteUserVbookBook.title;
            string fileName = Path.GetFileName(finalFilePath);
            string size = remoteUserVbookBook.sizeFile;
            string author = remoteUserVbookBook.author;
            string version = remoteUserVbookBook.versionFile;

            // These helpers are given only the file name, not the full path.
            uint vbookCRC32 = await FileUtilities.ComputeFileCRC32Async(fileName);
            long vbookFileSize = await FileUtilities.GetFileSizeAsync(fileName);
            long lastTimestamp = await FileUtilities.GetFileTimestampAsync(fileName);

            VbookInDB vbookInDB = DatabaseManager.GetVBookById(remoteUserVbookBook.id);

            if (vbookInDB == null)
            {
                DatabaseManager.InsertVBook(id, jsonId, title, fileName, size, author, version, vbookCRC32, vbookFileSize, lastTimestamp, true, 0);
            }
            else
            {
                // The existing saved scene number is passed back unchanged, so the reader's
                // progress survives an update to a new version.
                int currentSavedSceneNumberInDB = vbookInDB.SavedSceneNumber;

                DatabaseManager.UpdateVBook(id, jsonId, title, fileName, size, author, version, vbookCRC32, vbookFileSize, lastTimestamp, true, currentSavedSceneNumberInDB);
            }

            UnityLogger.LogWithTimer(logText, "'" + remoteUserVbookBook.title + "' successfully downloaded.", uiAppearanceDataSO.successLogTextColor);

            localFileListGenerator.GenerateFileButtons();
            CallRefreshRemoteFilesIfIsLoggedIn();
        }
        catch (UnauthorizedAccessException)
        {
            string errorMsg = "Access denied while processing the file.";
            errorHandler(errorMsg, MergeErrorType.Permission);
        }
        catch (DirectoryNotFoundException ex)
        {
            string errorMsg = "Directory not found during the file merge. " + ex.Message;
            errorHandler(errorMsg, MergeErrorType.DirectoryNotFound);
        }
        catch (PathTooLongException)
        {
            string errorMsg = "File path is too long for processing.";
            errorHandler(errorMsg, MergeErrorType.PathTooLong);
        }
        catch (IOException)
        {
            string errorMsg = "I/O error occurred. Final file may be corrupted.";
            errorHandler(errorMsg, MergeErrorType.IOError);
        }
        catch (Exception)
        {
            string errorMsg = "Unexpected error occurred during the file merge.";
            errorHandler(errorMsg, MergeErrorType.Unexpected);
        }
        finally
        {
            // This runs on every path, including success and the database-failure return, so
            // progress text never outlives the merge.
            progressDownloadText.text = string.Empty;
        }
    }

    public void CallRefreshRemoteFilesIfIsLoggedIn()
    {
        if (GenericUtilities.isLoggedIn)
        {
            getUserVBooksController.RefreshRemoteFiles();
        }
    }

    /// <summary>
    /// Handles errors encountered during the download process and ensures UI state is reset correctly.
    /// Cancels the ongoing download, stops all coroutines, and cleans up the progress bar and temp directory if necessary.
    /// </summary>
    /// <param name="errorMsg">Error message to display and log.</param>
    /// <param name="remoteVbookId">The ID of the remote VBook associated with the failed download.</param>
    void HandleDownloadError(string errorMsg, int remoteVbookId)
    {
        // Do nothing if there's no active download or if it was already cancelled
        if (!isDownloading || isDownloadCancelled)
        {
            return;
        }

        // Mark the download as cancelled and ended
        isDownloadCancelled = true;
        isDownloading = false;

        // Stop all active coroutines
        StopAllCoroutines();

        // Log and display the error message
        MyDebug.LogWarning(errorMsg);
        UnityLogger.LogWithTimer(logText, errorMsg, uiAppearanceDataSO.errorLogTextColor);

        // Check if the temporary directory is empty and delete it if so
        CheckAndClearTempDirIfEmpty(remoteVbookId);

        localFileListGenerator.GenerateFileButtons();
        CallRefreshRemoteFilesIfIsLoggedIn();
    }

    /// <summary>
    /// currentTempDirectory may already be null after a cleanup or a merge. In that case only the
    /// progress bar is hidden.
    /// </summary>
    private void CheckAndClearTempDirIfEmpty(int remoteVbookId)
    {
        if (currentTempDirectory != null)
        {
            bool tempDirectoryAlreadyExists = Directory.Exists(currentTempDirectory);
            int blockCount = 0;

            // Deletes temp file if is empty
            if (tempDirectoryAlreadyExists)
            {
                blockCount = Directory.GetFiles(currentTempDirectory, "block_*").Length;
                MyDebug.Log($"Trovati {blockCount} blocchi temporanei.");

                if (blockCount == 0)
                {
                    CleanUpTempDirectory(remoteVbookId);
                }
            }
        }

        OnOffProgressBar(false);
    }

    /// <summary>
    /// Deletes the current temporary download directory if it exists.
    /// Resets the currentTempDirectory variable to null afterwards.
    /// </summary>
    private void CleanUpTempDirectory(int remoteVbookId)
    {
        // Deletion is recursive, so every partial block goes too. The database record is removed
        // only after the directory is gone.
        if (!string.IsNullOrEmpty(currentTempDirectory) && Directory.Exists(currentTempDirectory))
        {
            Directory.Delete(currentTempDirectory, true);

            if (DatabaseManager.CheckAndCreateDatabaseIfNeeded())
            {
                DatabaseManager.DeleteTempVBook(remoteVbookId);
            }

            MyDebug.Log("Cartella temporanea eliminata.");
        }

        currentTempDirectory = null;
    }

    /// <summary>
    /// This returns false only while a download is active and its temp directory is the one about
    /// to be deleted. In every other case deletion may go ahead.
    /// </summary>
    public bool DownloadingFileIsDifferent(string tempDirectoryToDelete)
    {
        if (!isDownloading)
        {
            return true;
        }
        else
        {
            //This means the user is about to delete the temp dir of the current downloading file
            if (currentTempDirectory.Equals(tempDirectoryToDelete))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// This pauses only an active download, so the blocks and the refreshed timestamp are kept for
    /// the next launch.
    /// </summary>
    public void PauseDownloadFromOnApllicationQuitDB()
    {
        if (isDownloading)
        {
            PauseDownload();
        }
    }
}
