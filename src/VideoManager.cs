using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Keeps one pooled screen per clip and tracks every controller handed out, so all of them can be
/// stopped or returned together.
/// </summary>
public class VideoManager : MonoBehaviour
{
    public GameObject videoPlayerPrefab;
    public Transform videoInfoPointsContainer;
    public PoolingSystem poolingSystem;

    // Settings
    [SerializeField] SettingsSO settingsSO;

    [SerializeField] FileManagersDataSO fileManagersDataSO;

    SceneManager sceneManager;

    [HideInInspector]
    public List<VideoController> videoPlayerControllers;
    private void Awake()
    {
        sceneManager = GetComponent<SceneManager>();
    }

    private void Start()
    {
        // Inizializzazione delle liste e del pool
        videoPlayerControllers = new List<VideoController>();
        // Pre-warms the pool with a single screen; further screens are created on demand by the
        // pool.
        poolingSystem.InitializePool(videoPlayerPrefab, videoInfoPointsContainer, 1);
    }

    public void StopAllVideoPlayer()
    {
        for (int i = 0; i < videoPlayerControllers.Count; i++)
        {
            VideoController videoController = videoPlayerControllers[i];

            // Stops the video only on active screens, but deactivates every tracked screen either
            // way.
            if (videoController.gameObject.activeInHierarchy)
            {
                videoController.StopVideo();
            }

            videoController.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Cancellation is checked before and after decryption, so a cancelled request skips building a
    /// screen from bytes it already decrypted.
    /// </summary>
    public async Task LoadAndPlayVideoAsync(string path, System.Threading.CancellationToken token, Vector3 position)
    {
        token.ThrowIfCancellationRequested();

        byte[] decryptedBytes = await DecryptFileVideoAsync(path);
        // The scene manager is flagged after decryption and again after display, even when display
        // returned early on empty bytes.
        sceneManager.resourcesChanged = true;

        token.ThrowIfCancellationRequested();

        await ShowDecryptedVideoAsync(decryptedBytes, position, token);
        sceneManager.resourcesChanged = true;
    }

    private async Task<byte[]> DecryptFileVideoAsync(string fileToDecryptPath)
    {
        return await FileDecryptor.DecryptFileToMemoryAsync(fileToDecryptPath, KeyManager.GetDeoffuskedFileKey(), KeyManager.GetDeoffuskedFileIv());
    }

    public void ReturnAndCleanupVideoInfos()
    {
        // Each child goes back to the pool before its texture is released; the controller list is
        // then cleared in full, including entries whose screens were already inactive.
        foreach (Transform child in videoInfoPointsContainer)
        {
            // Ricicla il videoInfo, riportandolo al pool
            poolingSystem.ReturnObject(videoPlayerPrefab, child.gameObject);

            // Recupera il videoController e dealloca la RenderTexture
            VideoController videoController = child.GetComponent<VideoController>();
            if (videoController != null)
            {
                ReleaseOldTexture(videoController);

                // The clip's temporary file goes with its screen, once nothing plays from it.
                if (!string.IsNullOrEmpty(videoController.urlPath))
                    File.Delete(videoController.urlPath.Substring("file://".Length));
            }
        }

        // Se necessario, svuoti la lista videoPlayerControllers
        videoPlayerControllers.Clear();
    }

    /// <summary>
    /// Riceve i byte decriptati, scrive un file temporaneo, e crea/recupera il VideoPlayer dal pool.
    /// </summary>
    private async Task ShowDecryptedVideoAsync(byte[] decryptedBytes, Vector3 position, System.Threading.CancellationToken token)
    {
        // Empty or null bytes, or an app that is closing, produce no screen and leave no temporary
        // file behind.
        if (decryptedBytes == null || decryptedBytes.Length == 0 || GenericUtilities.isAppClosing)
        {
            return;
        }

        // Prepara un file temporaneo in modo asincrono
        string tempVideoFolder = Path.Combine(Application.temporaryCachePath, "VideoFiles");

        // Se la cartella non esiste, creala
        if (!Directory.Exists(tempVideoFolder))
        {
            Directory.CreateDirectory(tempVideoFolder);
        }

        // Genera un nome univoco per il file
        string fileName = System.Guid.NewGuid().ToString() + ".mp4";
        // A fresh GUID per clip keeps concurrent loads from writing to the same temporary path.
        string filePath = Path.Combine(tempVideoFolder, fileName);
        bool isPrepared = false;

        try
        {
            int chunkSize = 1024 * 1024; // Definisci la dimensione del chunk
            await FileUtilities.WriteFileInChunksAsync(filePath, decryptedBytes, chunkSize);

            // Preleva dal pool un GameObject con il VideoPlayer
            GameObject videoPlayerGO = poolingSystem.GetObject(videoPlayerPrefab);

            // When the pool yields nothing, the method returns here and the finally block still
            // deletes the temporary file.
            if (videoPlayerGO == null)
            {
                MyDebug.LogWarning("videoPlayerGO is null");
                return;
            }

            // The screen is kept inactive while its URL, settings and texture are swapped, and is
            // only shown again further down.
            if (videoPlayerGO.activeInHierarchy)
            {
                videoPlayerGO.SetActive(false);
            }

            VideoController videoController = videoPlayerGO.GetComponent<VideoController>();
            // The controller is added before preparation, so a failed or cancelled prepare still
            // leaves it in the list that gets stopped and cleaned up.
            videoPlayerControllers.Add(videoController);

            // Imposta l’URL e prepara
            videoController.urlPath = "file://" + filePath; // 'file://' per caricare da path assoluto
            videoController.videoPlayer.url = videoController.urlPath;

            ApplyVideoSettings(videoController);
            // The previous texture is released before the new one is assigned; otherwise each
            // reuse of a pooled screen would keep its old GPU memory.
            ReleaseOldTexture(videoController);

            // Crea la RenderTexture
            const int renderTextureWidth = 1920;
            const int renderTextureHeight = 1080;
            // The texture is always 1920x1080 with no depth buffer, whatever the clip's own
            // resolution.
            RenderTexture renderTexture = new RenderTexture(renderTextureWidth, renderTextureHeight, 0);
            renderTexture.Create();
            videoController.videoPlayer.targetTexture = renderTexture;

            // Imposta la RenderTexture sul materiale per il display del video
            videoController.quadRenderer.material.mainTexture = renderTexture;

            // Attiva il GO e posiziona/ruota come si faceva per l’immagine
            if (!videoPlayerGO.activeInHierarchy)
            {
                videoPlayerGO.SetActive(true);

                // Gestione dello scale iniziale
                if (videoController.initialScale == Vector3.zero)
                {
                    videoController.initialScale = videoPlayerGO.transform.localScale * fileManagersDataSO.sceneManagerDataSO.infoPointScaleFactorForVideo;
                    videoPlayerGO.transform.localScale = videoController.initialScale;
                }

                videoPlayerGO.transform.position = position;
                // Turns the screen's forward axis to point away from the world origin, along the
                // line from origin to position.
                Vector3 direction = videoPlayerGO.transform.position - Vector3.zero;
                videoPlayerGO.transform.rotation = Quaternion.LookRotation(direction);
            }

            // Avvia il preparing e attendi che finisca
            videoController.isPreparing = true;
            // Once prepared, the player plays from the file, so it stays until its screen is
            // returned to the pool.
            await videoController.PrepareVideoAsync(token);
            isPrepared = true;
        }
        catch (System.Threading.Tasks.TaskCanceledException)
        {
            MyDebug.LogWarning("Video preparation cancelled.");
        }
        catch (System.Exception ex)
        {
            MyDebug.LogWarning("Error during video processing: " + ex.Message);
        }
        finally
        {
            // Eliminiamo il file temporaneo, if no screen plays from it
            if (!isPrepared && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }

    private void ApplyVideoSettings(VideoController videoController)
    {
        // Volume and dimming are read from the settings at the moment a clip is shown; screens
        // already playing keep their earlier values.
        if (videoController.audioSource.volume != settingsSO.videoVolume)
            videoController.audioSource.volume = settingsSO.videoVolume;

        videoController.dimmingMask.SetOpacity(settingsSO.videoDimmingAlpha);
        videoController.dimmingMask.SetColor(settingsSO.videoDimmingColor);
        videoController.dimmingMask.SetBrightness(settingsSO.videoDimmingBrightness);
    }

    private static void ReleaseOldTexture(VideoController videoController)
    {
        // Se c’è una RenderTexture precedente, rilasciala
        if (videoController.videoPlayer.targetTexture != null)
            videoController.videoPlayer.targetTexture.Release();

        // Svuota la texture sul renderer
        if (videoController.quadRenderer.material.mainTexture != null)
            videoController.quadRenderer.material.mainTexture = null;
    }

    void OnVideoPrepared(VideoPlayer vp)
    {
        vp.prepareCompleted -= OnVideoPrepared;
    }
}
