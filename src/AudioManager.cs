using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Owns the music and narration sources and their buttons; narration playback is tied to
/// audioBookCancellationSource, which is replaced on every cancel so only the latest monitor loop
/// can advance the scene.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public AudioSource audioSourceMusic;
    public AudioSource audioSourceAudioBook;

    public Button musicButton;
    public Button audioBookButton;

    /// <summary>
    /// Only when set does a freshly loaded clip keep playing; otherwise ManageAudio stops it right
    /// after Play, so loading alone never starts sound.
    /// </summary>
    [HideInInspector] public bool musicIsPlayedByButton;
    [HideInInspector] public bool audioBookIsPlayedByButton;
    [HideInInspector] public CancellationTokenSource audioBookCancellationSource;
    [SerializeField] UIAppearanceDataSO uIAppearanceDataSO = default;
    [SerializeField] AudioPlayerUI audioBookPlayerUI = default;

    AudioButton musicButtonScript;
    AudioButton audioBookButtonScript;
    SceneManager sceneManager;

    bool isPaused = false;
    bool wasPlayingBeforePause = false;
    /// <summary>
    /// Set from the audio player panel so a paused narration is not read as finished by the monitor
    /// loop.
    /// </summary>
    bool isAudioBookPausedByAudioPlayer = false;
    
    void Awake()
    {
        sceneManager = GetComponent<SceneManager>();
    }

    void Start()
    {
        musicButton.interactable = false;
        musicButtonScript = musicButton.GetComponent<AudioButton>();
        audioBookButton.interactable = false;
        audioBookButtonScript = audioBookButton.GetComponent<AudioButton>();
    }

    public void ResetAudio()
    {
        ResetMusic(false);
        ResetAudioBook(false);
    }

    void ResetMusic(bool interactable)
    {
        ResetAudioByType(true, audioSourceMusic, musicButtonScript, musicButton, interactable);
    }

    public void ResetAudioBook(bool interactable)
    {
        ResetAudioByType(false, audioSourceAudioBook, audioBookButtonScript, audioBookButton, interactable);
    }

    /// <summary>
    /// Resetting narration also cancels its monitor, otherwise the stopped source would look
    /// finished and trigger NextScene.
    /// </summary>
    void ResetAudioByType(bool isMusic, AudioSource audioSource, AudioButton audioButtonScript, Button button, bool interactable)
    {
        if (isMusic)
        {
            musicIsPlayedByButton = false;
        }
        else
        {
            audioBookIsPlayedByButton = false;
            CancelPreviousAudioBookTask();
        }
            
        audioSource.Stop();
        audioButtonScript.UpdateButtonSprite();
        button.interactable = interactable;
    }

    public void StopAudio()
    {
        if (audioSourceMusic.isPlaying)
            audioSourceMusic.Stop();
        musicButton.interactable = false;

        // The monitor is cancelled before Stop, also for a narration paused from the player panel,
        // so the stopped source is not taken as the end of narration.
        if (audioSourceAudioBook.isPlaying || isAudioBookPausedByAudioPlayer)
        {
            CancelPreviousAudioBookTask();
            audioSourceAudioBook.Stop();
        }
            
        audioBookButton.interactable = false;

        // Hide the audio player UI if it's currently visible
        if (audioBookPlayerUI.audioPlayerContainer.activeSelf)
        {
            audioBookPlayerUI.audioPlayerContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Only non-main loads honour the token; a main load runs to the end even if cancellation was
    /// requested.
    /// </summary>
    public async Task LoadAndPlayAudioAsync(string path, CancellationToken token, AudioSource audioSource, bool isMain)
    {
        // Controlla se il task è stato cancellato
        if (!isMain)
            token.ThrowIfCancellationRequested();

        // Decrittiamo il file mp3
        byte[] decryptedBytes = await DecryptFileMp3Async(path);
        
        // Indico che ci sono altre risorse da decidare quando caricare
        sceneManager.resourcesChanged = true;

        // Controlla se il task è stato cancellato
        if (!isMain)
            token.ThrowIfCancellationRequested();
        
        // Riproduciamo il file mp3
        await PlayDecryptedAudioAsync(decryptedBytes, audioSource);
        
        // Indico che ci sono altre risorse da decidere quando caricare
        sceneManager.resourcesChanged = true;
    }

    async Task<byte[]> DecryptFileMp3Async(string fileToDecryptPath)
    {
        byte[] key = KeyManager.GetDeoffuskedFileKey();
        byte[] iv = KeyManager.GetDeoffuskedFileIv();
        
        // Decrypt in memory
        byte[] decryptedBytes = await FileDecryptor.DecryptFileToMemoryAsync(fileToDecryptPath, key, iv);
        
        return decryptedBytes;
    }

    void LogAudioError(string msg)
    {
        MyDebug.LogWarning(msg);
        UnityLogger.LogWithTimer(sceneManager.logText, msg, uIAppearanceDataSO.errorLogTextColor, null);
    }
    
    /// <summary>
    /// The clip is loaded through a temporary file because UnityWebRequest needs a file URL; the
    /// file is always deleted in finally, whatever the outcome.
    /// </summary>
    public async Task PlayDecryptedAudioAsync(byte[] decryptedBytes, AudioSource audioSource)
    {
        if (GenericUtilities.isAppClosing)
            return;
        
        // A null or zero-length buffer is logged and ignored, leaving the current clip unchanged.
        if (decryptedBytes == null || decryptedBytes.Length == 0)
        {
            LogAudioError("Decrypted audio is empty.");
            return;
        }

        // Creiamo la cartella temporanea
        string temporaryFolder = System.IO.Path.Combine(Application.temporaryCachePath, "MusicFiles");
        if (!System.IO.Directory.Exists(temporaryFolder))
        {
            System.IO.Directory.CreateDirectory(temporaryFolder);
        }
        
        // Creiamo un path univoco al file temporaneo in quella cartella
        string uniqueFileName = Guid.NewGuid().ToString() + ".mp3";
        string filePath = System.IO.Path.Combine(temporaryFolder, uniqueFileName);

        try
        {
            // Scriviamo i bytes a chunk nel filesystem
            int writeChunkSize = 1024 * 1024; // 1 MB
            await FileUtilities.WriteFileInChunksAsync(filePath, decryptedBytes, writeChunkSize);

            // Carichiamo l'audio come streaming da file usando UnityWebRequest
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file://" + filePath, AudioType.MPEG))
            {
                UnityWebRequestAsyncOperation requestTask = www.SendWebRequest();

                // Attendiamo il completamento
                while (!requestTask.isDone)
                {
                    await Task.Yield();
                }

                if (www.result == UnityWebRequest.Result.Success)
                {
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                    await Task.Yield();

                    // Assegniamo il clip e facciamo partire la riproduzione
                    audioSource.clip = clip;
                    await Task.Yield();
                    audioSource.Play();

                    // Gestiamo l’audio in base alla sorgente
                    if (audioSource == audioSourceMusic)
                    {
                        ManageAudio(audioSource, musicButton, musicIsPlayedByButton);
                        return;
                    }
                    else if (audioSource == audioSourceAudioBook)
                    {
                        // Cancels any earlier monitor and creates a fresh token before starting a
                        // new one, so only one loop ever waits on the narration.
                        CancelPreviousAudioBookTask();
                        ManageAudioWithMonitor(audioSource, audioBookButton, audioBookIsPlayedByButton, audioBookCancellationSource.Token);
                        return;
                    }
                }
                else
                    LogAudioError("Failed to load audio: " + www.error);
                
                return;
            }
        }
        catch (Exception ex)
        {
            LogAudioError("An error occurred while processing the audio: " + ex.Message);
            return;
        }
        finally
        {
            // Rimuoviamo il file temporaneo, se esiste
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }
        }
    }


    /// <summary>
    /// After this call the source always holds a new, uncancelled token; the cancelled one is not
    /// disposed.
    /// </summary>
    public void CancelPreviousAudioBookTask() {
        // Cancella il task precedente se esiste
        audioBookCancellationSource?.Cancel();
        // Crea un nuovo token per il nuovo task
        audioBookCancellationSource = new CancellationTokenSource();
    }

    public void ManageAudio(AudioSource audioSource, Button audioButton, bool isPlayedByButton)
    {
        if (!audioButton.interactable)
            audioButton.interactable = true;

        if (isPlayedByButton)
        {
            audioSource.Play();
        }
        else
        {
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }
    }

    public void SetAudiobookInPauseByAudioPlayer(bool isPaused) {
        isAudioBookPausedByAudioPlayer = isPaused;
    }

    // Metodo chiamato quando la pausa è attivata o disattivata
    void OnApplicationPause(bool pauseStatus)
    {
        // Only isPaused affects the monitor; wasPlayingBeforePause is set and cleared without
        // changing playback.
        isPaused = pauseStatus;
        if (isPaused)
            wasPlayingBeforePause = true;
        else
        {
            if (wasPlayingBeforePause)
                wasPlayingBeforePause = false;
        }
    }

    /// <summary>
    /// async void: exceptions other than cancellation are not observed by any caller. Returns once
    /// the clip ends or the token is cancelled.
    /// </summary>
    public async void ManageAudioWithMonitor(AudioSource audioSource, Button audioButton, bool isPlayedByButton, CancellationToken cancellationToken)
    {
        if (!audioButton.interactable)
            audioButton.interactable = true;

        if (isPlayedByButton)
        {
            audioSource.Play();

            //Ogni volta che parte un audiobook, apriamo il audio player
            // e cambiamo il relativo pulsante in pausa

            if (!audioBookPlayerUI.audioPlayerContainer.activeSelf) {
                audioBookPlayerUI.audioPlayerContainer.SetActive(true);
                audioBookPlayerUI.SetButtonSprite(false);
            }
            
            // Resettiamo la variabile perché l'audiobook è appena nato e non deriva
            // dalla modifica della variabile da parte del audio player.
            isAudioBookPausedByAudioPlayer = false;

            // Pause flags are cleared so a stale pause from an earlier clip cannot hold this loop
            // open.
            isPaused = false;
            wasPlayingBeforePause = false;

            try {
                // Monitora la riproduzione dell'audio o della pausa
                while ((audioSource.isPlaying || isPaused || isAudioBookPausedByAudioPlayer) && !cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(100, cancellationToken);
                }

                // Re-checks all conditions so the scene advances only on a natural end, not on
                // cancellation or a pause that began during the last delay.
                if (!cancellationToken.IsCancellationRequested && !audioSource.isPlaying && !isPaused && !isAudioBookPausedByAudioPlayer) {
                    MyDebug.Log("authomatic next scene");
                    sceneManager.NextScene();
                }
            }
            catch (TaskCanceledException)
            {
                // Maneggiamo la cancellazione del task
            }
        }
        else
        {
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }
    }
}
