using Priralio.VBook;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class SceneManager : MonoBehaviour
{
    [HideInInspector] public string previousExtractedVboPath = string.Empty;

    [Header("UI Components")]
    [SerializeField] private TMP_Text sceneNumberText;
    [SerializeField] private TMP_Text vboTextScrollView;
    [SerializeField] private ScrollRect vboTextScrollRect;
    public TMP_Text logText;
    [SerializeField] private Button nextSceneButton;
    [SerializeField] private Button prevSceneButton;
    [SerializeField] private Button homeButton;

    // VBO title text
    public TMP_Text vboTitleText;

    // Scene title text
    public TMP_Text sceneTitleText;

    [SerializeField] private CanvasGroup pageInputCanvasGroup;
    [SerializeField] private TMP_InputField pageInputField;
    [SerializeField] private GameObject panelBlockSceneLoading;
    [SerializeField] private GameObject loadingAnimated;
    [SerializeField] private Button toggleWorldCanvasButton;

    [Header("Config Managers")]
    [SerializeField] private FileManagersDataSO fileManagersDataSO;
    [SerializeField] private UIAppearanceDataSO uiAppearanceDataSO;

    [Header("Events")]
    [SerializeField] private GameEvent onMovementStateChanged;

    [HideInInspector] public int numberOfScenes;

    // VBook data structures
    [HideInInspector] public VBookModel vbook;
    [HideInInspector] public VbookInDB vbookInDB;
    [HideInInspector] public string extractionJsonPath;

    [HideInInspector] public int currentSceneIndex = 0;

    private CancellationTokenSource cts;

    [HideInInspector] public bool resourcesChanged;

    [HideInInspector] public string extractedFolderPath;

    [HideInInspector] public string originalFolderData = string.Empty;

    [HideInInspector] public bool vboNeedToBeReExtracted;

    [HideInInspector] public VbookInDB currentVboInDB;

    private VideoManager videoManager;
    private AudioManager audioManager;
    private ImageManager imageManager;
    private VboInitializer vboInitializer;

    private bool isLoading;

    private ToggleWorldCanvas toggleWorldCanvas;
    private FontSizeController fontSizeController;

    void Awake()
    {
        imageManager = GetComponent<ImageManager>();
        audioManager = GetComponent<AudioManager>();
        videoManager = GetComponent<VideoManager>();
        vboInitializer = GetComponent<VboInitializer>();
    }

    void Start()
    {
        toggleWorldCanvas = toggleWorldCanvasButton.GetComponent<ToggleWorldCanvas>();
        fontSizeController = vboTextScrollView.GetComponent<FontSizeController>();
        FileDecryptor.calculateDecriptionTime = fileManagersDataSO.sceneManagerDataSO.calculateDecriptionTime;
        cts = new CancellationTokenSource();
        SetSceneNavigationButtons(false);
        SetLoadingBlockingPanel(false);
        SetLoadingAnimatedImage(false);

        // On VR the system soft keyboard is suppressed for the page field.
        if (fileManagersDataSO.currentPlatform == AppPlatform.isVr)
            pageInputField.shouldHideSoftKeyboard = true;
    }

    /// <summary>
    /// Each property is written only when it differs, avoiding needless UI updates.
    /// </summary>
    public void SetSceneNavigationButtons(bool interactable)
    {
        if (nextSceneButton.interactable != interactable)
            nextSceneButton.interactable = interactable;

        if (prevSceneButton.interactable != interactable)
            prevSceneButton.interactable = interactable;

        if (homeButton.interactable != interactable)
            homeButton.interactable = interactable;

        if (pageInputCanvasGroup.interactable != interactable)
            pageInputCanvasGroup.interactable = interactable;
    }

    public void LoadFirstScene(bool restartScenesRequested)
    {
        if (GenericUtilities.isAppClosing)
            return;

        vboNeedToBeReExtracted = false;
        SetSceneNavigationButtons(false);

        // An empty path means no book has been extracted yet, so there is nothing to show.
        if (previousExtractedVboPath.Equals(string.Empty))
            return;

        SetLoadingBlockingPanel(true);
        SetLoadingAnimatedImage(true);

        // The page field holds as many digits as the scene count, for example 3 for 120 scenes.
        int totalScenesLength = numberOfScenes.ToString().Length;

        if (pageInputField.characterLimit != totalScenesLength)
            pageInputField.characterLimit = totalScenesLength;

        if (restartScenesRequested)
            currentSceneIndex = 0;
        else
        {
            // When the database cannot be opened the first scene is not loaded at all and the
            // loading overlays are removed.
            if (DatabaseManager.CheckAndCreateDatabaseIfNeeded())
            {
                currentSceneIndex = vbookInDB.SavedSceneNumber;
                audioManager.ResetAudio();
            }
            else
            {
                SetLoadingBlockingPanel(false);
                SetLoadingAnimatedImage(false);
                return;
            }
        }

        sceneNumberText.text = $"{currentSceneIndex + 1}/{numberOfScenes}";
        // Direction 0 reloads currentSceneIndex itself, which has just been set from a restart or
        // from the saved position.
        ChangeSceneAsync(0);
    }

    public void SaveSceneNumber()
    {
        if (previousExtractedVboPath.Equals(string.Empty))
            return;

        // Saves the 0-based index, which LoadFirstScene later restores as is.
        if (DatabaseManager.CheckAndCreateDatabaseIfNeeded())
            DatabaseManager.UpdateVBookField(vbookInDB.Id, nameof(VbookInDB.SavedSceneNumber), currentSceneIndex);
    }

    public void NextScene()
    {
        if (isLoading || previousExtractedVboPath.Equals(string.Empty))
            return;

        SetSceneNavigationButtons(false);

        ChangeSceneAsync(1);
    }

    public void PreviousScene()
    {
        if (isLoading || previousExtractedVboPath.Equals(string.Empty))
            return;

        SetSceneNavigationButtons(false);

        ChangeSceneAsync(-1);
    }

    public void OnSelectPageInputField()
    {
        pageInputField.textComponent.color = uiAppearanceDataSO.normalLogTextColor;
        pageInputField.text = string.Empty;
        logText.text = string.Empty;
    }

    public void SetLoadingBlockingPanel(bool isActive)
    {
        if (panelBlockSceneLoading.activeSelf != isActive)
            panelBlockSceneLoading.SetActive(isActive);
    }

    public void SetLoadingAnimatedImage(bool isActive)
    {
        if (loadingAnimated.activeSelf != isActive)
            loadingAnimated.SetActive(isActive);
    }

    public void OnPageInputSubmitByButton()
    {
        if (isLoading || string.IsNullOrEmpty(pageInputField.text))
            return;

        OnPageInputSubmit(pageInputField.text);
    }

    public void OnPageInputSubmit(string input)
    {
        if (isLoading || string.IsNullOrEmpty(input))
            return;

        SetSceneNavigationButtons(false);

        // Clear the current log message
        logText.text = string.Empty;

        if (int.TryParse(input, out int pageNumber))
        {
            // The page number is 1-based; the same page as the current one is rejected so it is
            // not needlessly reloaded.
            if (pageNumber >= 1 && pageNumber <= numberOfScenes && pageNumber != currentSceneIndex + 1)
            {
                // Converts to a 0-based index and loads with direction 0, so no offset is applied.
                currentSceneIndex = pageNumber - 1;
                ChangeSceneAsync(0);
                return;
            }
            else
            {
                if (pageInputField.textComponent.color != uiAppearanceDataSO.errorLogTextColor)
                    SetInputFieldColor(uiAppearanceDataSO.errorLogTextColor);

                UnityLogger.LogWithTimer(logText, "Choose a number between 1 and " + numberOfScenes + ", different from the current page.", uiAppearanceDataSO.errorLogTextColor);
                UpdateSceneNavigationButtons();
                return;
            }
        }
        else
        {
            if (pageInputField.textComponent.color != uiAppearanceDataSO.errorLogTextColor)
                SetInputFieldColor(uiAppearanceDataSO.errorLogTextColor);

            UnityLogger.LogWithTimer(logText, "Invalid input. Please enter a numeric page number.", uiAppearanceDataSO.errorLogTextColor);
            UpdateSceneNavigationButtons();
            return;
        }
    }

    private void SetInputFieldColor(Color color)
    {
        pageInputField.textComponent.color = color;
    }

    /// <summary>
    /// Always leaves a new, uncancelled source in cts, even when none existed yet.
    /// </summary>
    private void CancelAndDisposeTokenSource()
    {
        if (cts != null)
        {
            cts.Cancel();
            cts.Dispose();
        }

        cts = new CancellationTokenSource();
    }

    /// <summary>
    /// Collection and finalizer wait run on a worker thread so the frame is not stalled.
    /// </summary>
    public async Task ForceGCAsync()
    {
        await Task.Run(() =>
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        });
    }

    private async Task ChangeSceneAsync(int direction)
    {
        if (isLoading || GenericUtilities.isAppClosing)
            return;

        isLoading = true;
        SetLoadingBlockingPanel(true);
        SetLoadingAnimatedImage(true);
        HandleEyeButtonInteraction(false, false);

        // Reset of the input field
        if (pageInputField.textComponent.color != uiAppearanceDataSO.normalLogTextColor)
            SetInputFieldColor(uiAppearanceDataSO.normalLogTextColor);

        if (!pageInputField.text.Equals(string.Empty))
            pageInputField.text = string.Empty;

        // Cancels whatever side content the previous scene is still loading and issues a fresh
        // token, so only the scene about to load can keep running tasks.
        CancelAndDisposeTokenSource();

        // Snapshots the extracted folder and compares it with the snapshot taken at load; any
        // difference means files on disk changed, so the book is discarded and re-extracted before
        // any scene is shown.
        string currentFolderData = await FileUtilities.GenerateFolderDataAsync(extractedFolderPath);

        if (!originalFolderData.Equals(currentFolderData))
        {
            MyDebug.LogWarning("VBook modified! Need to be reloaded.");
            UnityLogger.LogWithTimer(logText, "ERROR: Content modified! Need to be reloaded...", uiAppearanceDataSO.errorLogTextColor);

            currentFolderData = string.Empty;
            originalFolderData = string.Empty;
            // Order matters: wait for the extracted folder to be gone, free the current page, then
            // set vboNeedToBeReExtracted before LoadNewVBO so the initializer extracts again
            // instead of reusing the folder.
            await FileUtilities.WaitUntilFileOrDirectoryIsDeleted(extractedFolderPath);
            await ClearCurrentPageResources();
            vboNeedToBeReExtracted = true;
            vboInitializer.LoadNewVBO(currentVboInDB);
            // isLoading is cleared here because this path returns before the normal reset at the
            // end of the method; leaving it set would block every later navigation.
            isLoading = false;
            HandleEyeButtonInteraction(true, true);
            return;
        }

        int newIndex = currentSceneIndex + direction;

        // newIndex below zero is not rejected; it only disables back and home, and the load
        // continues with that index.
        if (newIndex < 0)
        {
            if (prevSceneButton.interactable)
                prevSceneButton.interactable = false;

            if (homeButton.interactable)
                homeButton.interactable = false;
        }

        // For auto end audiobook
        if (newIndex >= numberOfScenes)
        {
            SetLoadingBlockingPanel(false);
            SetLoadingAnimatedImage(false);
            isLoading = false;
            audioManager.ResetAudioBook(true);
            UpdateSceneNavigationButtons();
            HandleEyeButtonInteraction(true, true);
            return;
        }

        await ClearCurrentPageResources();

        currentSceneIndex = newIndex;
        logText.text = $"LOADING Scene {currentSceneIndex + 1}";
        logText.color = uiAppearanceDataSO.normalLogTextColor;

        bool exceptionErrorOccurred = false;
        bool operationCancelled = false;
        try
        {
            await LoadSceneAsync(cts.Token);
        }
        catch (OperationCanceledException)
        {
            operationCancelled = true;
        }
        catch (Exception ex)
        {
            exceptionErrorOccurred = true;
            MyDebug.LogWarning("Error during loding new scene: " + ex);
            UnityLogger.LogWithTimer(logText, "An error occured during loding new scene.", uiAppearanceDataSO.errorLogTextColor);
        }
        finally
        {
            if (!exceptionErrorOccurred && !operationCancelled)
                UnityLogger.LogWithTimer(logText, $"Scene {currentSceneIndex + 1} is fully loaded", uiAppearanceDataSO.successLogTextColor);

            // On cancellation the spinner and the buttons stay as they are because a newer load,
            // which cancelled this one, already owns them.
            if (!operationCancelled)
            {
                SetLoadingAnimatedImage(false);
                UpdateSceneNavigationButtons();
            }
        }

        // A cancelled load leaves isLoading and the eye button to the newer load as well.
        if (operationCancelled)
            return;

        // These resets run after the finally block, so they are skipped if an exception escapes
        // the catch clauses; other errors are caught above, so they are normally reached.
        exceptionErrorOccurred = false;
        isLoading = false;
        HandleEyeButtonInteraction(true, true);
    }

    /// <summary>
    /// While one of the non-main panels is open and interaction is allowed, the eye button stays
    /// disabled whatever interactable says.
    /// </summary>
    private void HandleEyeButtonInteraction(bool interactable, bool canInteract)
    {
        toggleWorldCanvas.canInteractWithEyeButton = canInteract;

        if (canInteract && toggleWorldCanvas.IsOneOfNoMainPanelActive())
        {
            if (toggleWorldCanvas.toggleCanvasButton.interactable)      
                toggleWorldCanvas.toggleCanvasButton.interactable = false;         
        }
        else
        {
            if (toggleWorldCanvas.toggleCanvasButton.interactable != interactable)
                toggleWorldCanvas.toggleCanvasButton.interactable = interactable;         
        }
    }

    /// <summary>
    /// With a single scene (or none) all navigation, including the page field, stays disabled.
    /// </summary>
    private void UpdateSceneNavigationButtons()
    {
        if (numberOfScenes > 1)
        {
            prevSceneButton.interactable = currentSceneIndex > 0;
            nextSceneButton.interactable = currentSceneIndex < numberOfScenes - 1;
            homeButton.interactable = currentSceneIndex > 0;
            pageInputCanvasGroup.interactable = true;
        }
        else
            SetSceneNavigationButtons(false);
    }

    public async Task ClearCurrentPageResources()
    {
        // MAIN SCENE
        if (!vboTextScrollView.Equals(string.Empty))
        {
            vboTextScrollView.text = string.Empty;
        }

        sceneTitleText.text = string.Empty;

        // Stops rotation of the 360 sphere and raises the movement event with true before the
        // media is released.
        imageManager.panoramicSphereRotator.isRotating = false;
        onMovementStateChanged.Raise(true);

        audioManager.StopAudio();

        videoManager.StopAllVideoPlayer();

        imageManager.ReturnAndCleanupImageInfos();

        videoManager.ReturnAndCleanupVideoInfos();

        // When resources changed force GC
        if (resourcesChanged)
        {
            // The flag is cleared before the awaits so a second call during the collection does
            // not collect again.
            resourcesChanged = false;
            await ForceGCAsync();
            await Resources.UnloadUnusedAssets();
        }
    }

    private async Task LoadSceneAsync(CancellationToken token)
    {
        // Text and background are shown first and the blocking panel is lifted before audio,
        // images and music load, so the reader can scroll and navigate while slower media arrives.
        await UpdateMainContentSceneAsync(token);

        // isLoading goes false here, before side content finishes, so navigation works again
        // mid-load; a new ChangeSceneAsync then cancels this token and the remaining side loads
        // stop with OperationCanceledException.
        isLoading = false;
        UpdateSceneNavigationButtons();
        SetLoadingBlockingPanel(false);

        // Stops before side content if a newer navigation has already cancelled this load.
        token.ThrowIfCancellationRequested();

        await UpdateSideContentSceneAsync(token);
    }

    /// <summary>
    /// Track if the task UpdateMainContentSceneAsync was called directly from the progress manager or after having called UpdateSideContentSceneAsync.
    /// </summary>
    private async Task UpdateMainContentSceneAsync(CancellationToken token, bool isMain = true)
    {
        // Only cancellable when called from outside LoadSceneAsync; isMain true means the normal
        // scene-load path.
        if (!isMain) token.ThrowIfCancellationRequested();

        // Speed Optimization: Get the current scene directly
        VBookScene currentScene = vbook.data.vbookScenes[currentSceneIndex];

        // Scroll to the top of the text
        vboTextScrollRect.verticalNormalizedPosition = 1f;

        vboTextScrollView.text = currentScene.sceneText.sceneText;

        HandleCanvasBackGround();

        // IsNullOrWhiteSpace already covers the empty string, so the Equals check adds nothing;
        // the result tells the world canvas whether to show text UI.
        bool textIsEmpty = string.IsNullOrWhiteSpace(vboTextScrollView.text) || vboTextScrollView.text.Equals(string.Empty);
        toggleWorldCanvas.isTextEmpty = textIsEmpty;
        toggleWorldCanvas.UpdateUIBasedOnText();
        fontSizeController.UpdateButtonsByMiddleState();

        // Update scene number text
        sceneNumberText.text = $"{currentSceneIndex + 1}/{numberOfScenes}";

        sceneTitleText.text = currentScene.sceneTitle;

        await Task.CompletedTask;
    }

    public void HandleCanvasBackGround()
    {
        // User choice wins over the book: a chosen image type first, otherwise the user colour.
        // Only in auto mode does the scene's canvasImage decide.
        if (!CanvasBackgroundHandler.isAuto)
        {
            if (!CanvasBackgroundHandler.userImageType.Equals(string.Empty))
            {
                CanvasBackgroundHandler.SetBackgroundImage(CanvasBackgroundHandler.userImageType);
            }
            else
            {
                CanvasBackgroundHandler.SetBackgroundColor(CanvasBackgroundHandler.userColor);
            }
        }
        else
        {
            if (currentVboInDB == null)
            {
                CanvasBackgroundHandler.SetBackgroundColor(Color.white);
                return;
            }

            string worldCanvasImageTypeToLoad = vbook.data.vbookScenes[currentSceneIndex].sceneText.canvasImage;

            if (TestWorldCanvasColor.IsTESTWorldCanvasActive())
                worldCanvasImageTypeToLoad = TestWorldCanvasColor.GenerateRandomCanvasTypeForTEST();

            if (string.IsNullOrWhiteSpace(worldCanvasImageTypeToLoad) || worldCanvasImageTypeToLoad.Equals(string.Empty))
            {
                CanvasBackgroundHandler.SetBackgroundColor(Color.white);
                return;
            }

            // Checks run in this order, so a value containing "#" is always read as a hex colour
            // even if it also contains "Random" or "Image".
            if (worldCanvasImageTypeToLoad.Contains("#"))
            {
                CanvasBackgroundHandler.SetBackgroundColor(StringUtilities.GetColorFromHex(worldCanvasImageTypeToLoad));
                return;
            }

            if (worldCanvasImageTypeToLoad.Contains("Random"))
            {
                CanvasBackgroundHandler.SetRandomCanvasType(worldCanvasImageTypeToLoad);
                return;
            }

            if (worldCanvasImageTypeToLoad.Contains("Image"))
            {
                CanvasBackgroundHandler.SetBackgroundImage(worldCanvasImageTypeToLoad);
                return;
            }

            // Default
            CanvasBackgroundHandler.SetBackgroundColor(Color.white);
        }
    }

    /// <summary>
    /// Here you can customize the order with which the scene events get updated, for example you can change 
    /// audio clips with music clips if you want, same thing apply for the images and the videos.
    /// </summary>
    private async Task UpdateSideContentSceneAsync(CancellationToken token, bool isMain = false)
    {
        // When the audiobook was started by its button, the 360 image loads before the audiobook;
        // otherwise the audiobook comes first. The movement event always comes right after the
        // audio.
        if (!audioManager.audioBookIsPlayedByButton)
        {
            if (!isMain) token.ThrowIfCancellationRequested();

            await HandleAudioBook(token, isMain);

            // Has the task been called directly from the progress manager?
            if (!isMain) token.ThrowIfCancellationRequested();

            // Must be after audio and before image 360
            onMovementStateChanged.Raise(vbook.data.vbookScenes[currentSceneIndex].avatarMovement);

            // Has the task been called directly from the progress manager?
            if (!isMain) token.ThrowIfCancellationRequested();

            // The 360 image is loaded only after the movement state is raised, as required by the
            // ordering note above.
            await Handle360Image(isMain, token);
        }
        else
        {
            // Has the task been called directly from the progress manager?
            if (!isMain) token.ThrowIfCancellationRequested();

            await Handle360Image(isMain, token);

            // Has the task been called directly from the progress manager?
            if (!isMain) token.ThrowIfCancellationRequested();

            await HandleAudioBook(token, isMain);

            // Has the task been called directly from the progress manager?
            if (!isMain) token.ThrowIfCancellationRequested();

            // Must be after audio and before image 360
            onMovementStateChanged.Raise(vbook.data.vbookScenes[currentSceneIndex].avatarMovement);
        }

        // Has the task been called directly from the progress manager?
        if (!isMain) token.ThrowIfCancellationRequested();

        await HandleMusic(isMain, token);

        // Has the task been called directly from the progress manager?
        if (!isMain) token.ThrowIfCancellationRequested();

        await HandleInfoPoints(isMain, token);
    }

    /// <summary>
    /// Here you can decide which extension you want to search among the infoPoints, 
    /// then you can add the resource to download in the task list.
    /// </summary>
    private async Task HandleInfoPoints(bool isMain, CancellationToken token)
    {
        // All info point videos and images are started together and awaited as one, so one slow
        // file does not delay the others starting.
        List<Task> tasksToAwait = new List<Task>();

        // This is only an example (!)
        bool considerInfoPointExample = fileManagersDataSO.sceneManagerDataSO.considerInfoPointExample;
        if (considerInfoPointExample)
        {
            // Has the task been called directly from the progress manager?
            if (!isMain) token.ThrowIfCancellationRequested();

            List<string> resourceVideoInfoPointsPath = new List<string>();
            List<InfoPoints> videoInfoPointsData = new List<InfoPoints>();

            // Choose your own extensions
            List<string> extensionForVideoFile = new List<string>() { ".mp4" };

            videoInfoPointsData = InfoPointPath(currentSceneIndex, extensionForVideoFile);

            if (videoInfoPointsData != null && videoInfoPointsData.Count > 0)
            {
                resourceVideoInfoPointsPath = FullExtractedResourceInfoPoints(ref videoInfoPointsData);
            }

            if (resourceVideoInfoPointsPath.Count > 0 && videoInfoPointsData.Count > 0)
            {
                for (int i = 0; i < resourceVideoInfoPointsPath.Count; i++)
                {
                    // Has the task been called directly from the progress manager?
                    if (!isMain) token.ThrowIfCancellationRequested();

                    // indexInListInfoPoint maps back to the scene's full infoPoints list, because
                    // the filtered list and path list only hold matching entries, in the same
                    // order.
                    Task videoTask = videoManager.LoadAndPlayVideoAsync(
                        resourceVideoInfoPointsPath[i],
                        token,
                        vbook.data.vbookScenes[currentSceneIndex].infoPoints[videoInfoPointsData[i].indexInListInfoPoint].position);

                    tasksToAwait.Add(videoTask);
                }
            }

            // Has the task been called directly from the progress manager?
            if (!isMain) token.ThrowIfCancellationRequested();

            List<string> resourceImageInfoPointsPath = new List<string>();
            List<InfoPoints> imageInfoPointsData = new List<InfoPoints>();

            // Choose your own extensions
            List<string> extensionsForImage = new List<string>() { ".jpeg", ".jpg" };

            imageInfoPointsData = InfoPointPath(currentSceneIndex, extensionsForImage);

            if (imageInfoPointsData != null && imageInfoPointsData.Count > 0)
            {
                resourceImageInfoPointsPath = FullExtractedResourceInfoPoints(ref imageInfoPointsData);
            }

            if (resourceImageInfoPointsPath.Count > 0 && imageInfoPointsData.Count > 0)
            {
                for (int i = 0; i < resourceImageInfoPointsPath.Count; i++)
                {
                    // Has the task been called directly from the progress manager?
                    if (!isMain) token.ThrowIfCancellationRequested();

                    Task imageTask = imageManager.LoadAndDisplayImageAsync(
                        resourceImageInfoPointsPath[i],
                        token,
                        false,
                        vbook.data.vbookScenes[currentSceneIndex].infoPoints[imageInfoPointsData[i].indexInListInfoPoint].position,
                        isMain,
                        false);

                    tasksToAwait.Add(imageTask);
                }
            }
        }

        // With the example disabled the list is empty and WhenAll completes at once.
        await Task.WhenAll(tasksToAwait.ToArray());
        tasksToAwait.Clear();
    }

    private async Task HandleMusic(bool isMain, CancellationToken token)
    {
        string decryptFilePath = string.Empty;
        string musicPath = vbook.data.vbookScenes[currentSceneIndex].sceneMusic.musicPath;

        if (!string.IsNullOrEmpty(musicPath))
        {
            decryptFilePath = FullExtractedResourcePath(ref musicPath);
        }

        if (!string.IsNullOrEmpty(decryptFilePath))
        {
            // Has the task been called directly from the progress manager?
            if (!isMain) token.ThrowIfCancellationRequested();

            await audioManager.LoadAndPlayAudioAsync(decryptFilePath, token, audioManager.audioSourceMusic, isMain);
        }
    }

    private async Task Handle360Image(bool isMain, CancellationToken token)
    {
        string decryptFilePath = string.Empty;
        VBookScene currentScene = vbook.data.vbookScenes[currentSceneIndex];

        string image360Path = currentScene.image360Path;

        if (!string.IsNullOrEmpty(image360Path))
        {
            decryptFilePath = FullExtractedResourcePath(ref image360Path);
        }

        if (!string.IsNullOrEmpty(decryptFilePath))
        {
            // Has the task been called directly from the progress manager?
            if (!isMain) token.ThrowIfCancellationRequested();

            await imageManager.LoadAndDisplayImageAsync(decryptFilePath, token, true, Vector3.zero, isMain, currentScene.isRotating);
        }
    }

    private async Task HandleAudioBook(CancellationToken token, bool isMain)
    {
        // Has the task been called directly from the progress manager?
        if (!isMain) token.ThrowIfCancellationRequested();

        string decryptFilePath = string.Empty;
        string audioBookPath = vbook.data.vbookScenes[currentSceneIndex].sceneText.audioBookPath;

        if (!string.IsNullOrEmpty(audioBookPath))
        {
            decryptFilePath = FullExtractedResourcePath(ref audioBookPath);
        }

        if (!string.IsNullOrEmpty(decryptFilePath))
        {
            await audioManager.LoadAndPlayAudioAsync(decryptFilePath, token, audioManager.audioSourceAudioBook, isMain);
        }
    }

    /// <summary>
    /// First, for each infoPoint, multimediaPath gets obtained from the vbook model.
    /// Then, a check is performed to see if the multimediaPath ends with any of the specified extensions.
    /// If it does, an infoPoint object is created... and added to infoPointsDataIndexed if it does not already exist.
    /// Finally, the list of infoPointsDataIndexed is returned.
    /// </summary>
    private List<InfoPoints> InfoPointPath(int sceneIndex, List<string> extensions)
    {
        // Get the scene
        VBookScene currentScene = vbook.data.vbookScenes[sceneIndex];
        List<InfoPoints> infoPointsDataIndexed = new List<InfoPoints>();

        for (int i = 0; i < currentScene.infoPoints.Count; i++)
        {
            string multimediaPath = currentScene.infoPoints[i].multimediaPath;

            // Check if the path ends with any of the provided extensions
            if (extensions.Any(extension => multimediaPath.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
            {
                // Create an infoPoint with the index and the path
                InfoPoints info = new InfoPoints
                {
                    infoPointsPath = multimediaPath,
                    indexInListInfoPoint = i
                };

                // Contains relies on InfoPoints equality; each entry carries its own index, so
                // duplicates are only dropped if that equality ignores the index.
                if (!infoPointsDataIndexed.Contains(info))
                {
                    infoPointsDataIndexed.Add(info);
                }
            }
        }

        return infoPointsDataIndexed;
    }

    /// <summary>
    /// Adjusts the given resource path to point to the correct location within the extracted directory structure.
    /// This is necessary because JSON files maintain a specific directory structure, and this method ensures
    /// that resources like videos are loaded from the expected directory within the VBook extraction path.
    /// </summary>
    private string FullExtractedResourcePath(ref string resourcePath)
    {
        // Find the start of the scene path
        int startIndex = resourcePath.IndexOf("Scene", StringComparison.OrdinalIgnoreCase);
        if (startIndex != -1)
        {
            // Extract the portion of the path starting from "Scene"
            resourcePath = resourcePath.Substring(startIndex);
        }

        var trackPath = Path.Combine(extractionJsonPath, resourcePath);
        string currentFileName = Path.GetFileNameWithoutExtension(trackPath);
        // Extracted resources are stored with a ".data" extension, so the original extension is
        // replaced.
        return Path.Combine(Path.GetDirectoryName(trackPath), currentFileName + ".data");
    }

    private List<string> FullExtractedResourceInfoPoints(ref List<InfoPoints> resourceInfoPoints)
    {
        List<string> infoPointPaths = new List<string>();

        foreach (InfoPoints info in resourceInfoPoints)
        {
            // Find the start of the infoPoint path
            int startIndex = info.infoPointsPath.IndexOf("Scene", StringComparison.OrdinalIgnoreCase);
            if (startIndex != -1)
            {
                // Extract the portion of the path starting from the folder name
                info.infoPointsPath = info.infoPointsPath.Substring(startIndex);
            }

            // Extract the folder name and fix the path
            string infoPointPath = Path.Combine(extractionJsonPath, info.infoPointsPath);

            string currentFileName = Path.GetFileNameWithoutExtension(infoPointPath);
            infoPointPath = Path.Combine(Path.GetDirectoryName(infoPointPath), currentFileName + ".data");

            infoPointPaths.Add(infoPointPath);
        }

        return infoPointPaths;
    }

    public void QuitApp()
    {
        Application.Quit();
    }

    private void OnApplicationQuit()
    {
        MyDebug.Log("OnApplicationQuit called.");

        // Set first so LoadFirstScene and ChangeSceneAsync refuse new work during shutdown.
        GenericUtilities.isAppClosing = true;
        SaveSceneNumber();

        if (videoManager.videoPlayerControllers != null && videoManager.videoPlayerControllers.Count > 0)
        {
            // Stop the video playback
            for (int i = 0; i < videoManager.videoPlayerControllers.Count; i++)
            {
                VideoPlayer currentVideoPlayer = videoManager.videoPlayerControllers[i].videoPlayer;
                if (currentVideoPlayer != null && currentVideoPlayer.isPlaying)
                {
                    MyDebug.Log("Stopping VideoPlayer...");
                    currentVideoPlayer.Stop();
                }
            }

            // Start a coroutine to wait until the video player has finished
            StartCoroutine(WaitForVideoPlayersToFinish());
        }
        else
        {
            // It start cleanup
            MyDebug.Log("None videoplayers has found. Start Cleanup.");
            Cleanup();
        }
    }

    private IEnumerator WaitForVideoPlayersToFinish()
    {
        for (int i = 0; i < videoManager.videoPlayerControllers.Count; i++)
        {
            MyDebug.Log("Waiting for VideoPlayer to finish...");
            VideoPlayer videoPlayer = videoManager.videoPlayerControllers[i].videoPlayer;
            // Wait until the video player is no longer playing
            while (videoPlayer.isPlaying)
            {
                yield return null;
            }
            MyDebug.Log("VideoPlayer finished.");
        }

        // Now perform cleanup...
        Cleanup();
    }

    /// <summary>
    /// async void: it runs unawaited from quit handling, so failures after the first await are not
    /// seen by the caller and shutdown may finish first.
    /// </summary>
    private async void Cleanup()
    {
        MyDebug.Log("Performing cleanup...");

        CancelAndDisposeTokenSource();
        await ClearCurrentPageResources();

        // Delete the entire previous extracted VBO and its files... (!)
        try
        {
            // A failed delete of the extracted book is logged and cleanup goes on to the cache
            // files.
            await DeletePreviousExtractedVBOAsync();
        }
        catch (Exception ex)
        {
            MyDebug.LogWarning("Impossible to complete the deletation of the vbook extracted due to: " + ex.Message);
        }

        // Clear all temporary files in the temporacachepath folder
        string temporaryCachePath = Application.temporaryCachePath;
        if (Directory.Exists(temporaryCachePath))
        {
            string[] cacheFiles = Directory.GetFiles(temporaryCachePath, "*", SearchOption.AllDirectories);

            foreach (string file in cacheFiles)
            {
                // Each cache file is deleted on its own, so a locked file does not stop the rest;
                // folders are left in place.
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    MyDebug.LogWarning("Cannot delete the file in temporarycachepath due to: " + ex.Message);
                }
            }
        }

        // In theory, it releases all streaming media resources, so make sure all VideoPlayer instances are deleted when you no longer need access to the remote media file.

        // Clean up VideoPlayer
        if (videoManager.videoPlayerControllers != null)
        {
            if (videoManager.videoPlayerControllers.Count > 0)
            {
                for (int i = 0; i < videoManager.videoPlayerControllers.Count; i++)
                {
                    // Controllers are destroyed only after the page resources are cleared above.
                    DestroyImmediate(videoManager.videoPlayerControllers[i]);
                }
                videoManager.videoPlayerControllers.Clear();
            }

            videoManager.videoPlayerControllers = null;
        }

        // Force a Garbage Collection to free up unused resources
        MyDebug.Log("Forcing GC and unloading unused assets...");
        System.GC.Collect();

        // Optionally, trigger Unity to unload unused assets
        await Resources.UnloadUnusedAssets();

        MyDebug.Log("Cleanup completed");
    }

    public async Task DeletePreviousExtractedVBOAsync()
    {
        // Nothing is deleted when no book was extracted or the folder is already gone; the
        // recursive delete runs off the main thread.
        if (!previousExtractedVboPath.Equals(string.Empty) && Directory.Exists(previousExtractedVboPath))
        {
            await Task.Run(() =>
            {
                Directory.Delete(previousExtractedVboPath, true);
            });
        }
    }
}
