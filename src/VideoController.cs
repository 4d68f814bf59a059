using System;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoController : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    public AudioSource audioSource;
    public Renderer quadRenderer;
    public Slider progressBar;
    public TMP_Text progressBarValueText;
    public Image imageButtonToggleVideo;
    public Sprite playSprite;
    public Sprite pauseSprite;
    public TMP_Text headerText;
    public DimmingMask dimmingMask;

    [HideInInspector] public string urlPath;
    [HideInInspector] public CancellationTokenSource cancellationTokenSource;
    [HideInInspector] public Vector3 initialScale;

    private bool isDragging = false;
    [HideInInspector] public bool isPreparing = false;

    void Start()
    {
        // Subscribed here and removed in OnDestroy, so OnVideoEnd only fires while this component
        // exists.
        videoPlayer.loopPointReached += OnVideoEnd;
    }

    void Update()
    {
        // Update the progress bar only if not dragging
        if (videoPlayer.isPlaying && !isDragging)
        {
            // Progress is a fraction from 0 to 1. At 30 s into a 120 s video the bar reads 0.25.
            progressBar.value = (float)(videoPlayer.time / videoPlayer.length);
            progressBarValueText.text = StringUtilities.FormatTime(videoPlayer.time) + "/" + StringUtilities.FormatTime(videoPlayer.length);
        }
    }

    public void OnProgressBarChanged(float value)
    {
        // Setting the slider value from Update also fires this callback. The isDragging check
        // makes only user drags seek. For example, 0.5 on a 120 s video seeks to 60 s.
        if (isDragging)
        {
            // Update video position while dragging
            videoPlayer.time = value * videoPlayer.length;
            progressBarValueText.text = StringUtilities.FormatTime(videoPlayer.time) + "/" + StringUtilities.FormatTime(videoPlayer.length);
        }
    }

    public void OnBeginDrag()
    {
        isDragging = true; // Indicate dragging started
    }

    public void OnEndDrag()
    {
        isDragging = false; // Indicate dragging ended
    }

    void OnVideoEnd(VideoPlayer videoPlayer)
    {
        // Check if the video is not playing before entering the code block
        if (!videoPlayer.isPlaying)
        {
            MyDebug.Log("End video...");
            UpdateSpriteState(false);
        }
    }

    public async void ToggleVideoPlayback()
    {
        if (videoPlayer.isPlaying)
        {
            // Pause the currently playing video
            videoPlayer.Pause();
            UpdateSpriteState(false);
        }
        else
        {
            // The play sprite stays shown while preparing. It switches to pause only once Play is
            // called.
            UpdateSpriteState(false);
            // Prepare the video if it is not prepared
            if (!videoPlayer.isPrepared && !isPreparing)
            {
                MyDebug.Log("Video not prepared. Preparing now...");

                // Create a CancellationTokenSource for this preparation task
                cancellationTokenSource = new CancellationTokenSource();

                try
                {
                    isPreparing = true;

                    // Await the asynchronous preparation
                    await PrepareVideoAsync(cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    MyDebug.LogWarning("Video preparation cancelled.");
                    // StopVideo causes this path. The video is left unplayed.
                    return; // Exit if preparation was cancelled
                }
                finally
                {
                    // The flag is cleared after success, cancellation or any other exception.
                    isPreparing = false;
                }
            }
            // Play the video if it is prepared
            if (videoPlayer.isPrepared)
            {
                videoPlayer.Play();
                UpdateSpriteState(true);
            }
            else
            {
                MyDebug.LogWarning("Video is not ready and cannot be played.");
            }
        }
    }

    public void StopVideo()
    {
        // Stop the video if it's playing or prepared
        if (videoPlayer.isPlaying || videoPlayer.isPrepared)
        {
            videoPlayer.Stop();
            progressBar.value = 0;
            progressBarValueText.text = StringUtilities.FormatTime(videoPlayer.time) + "/" + StringUtilities.FormatTime(videoPlayer.length);
            UpdateSpriteState(false);
        }

        // If preparing is in progress, cancel the preparation
        if (isPreparing && cancellationTokenSource != null)
        {
            // Cancel only sets the token. The preparing loop notices it on its next iteration and
            // throws.
            cancellationTokenSource.Cancel();
        }
    }

    // Asynchronous method to prepare the video
    public async Task PrepareVideoAsync(CancellationToken cancellationToken)
    {
        // Prepare the video
        videoPlayer.Prepare();

        // Wait until the video is fully prepared or until cancelled
        while (!videoPlayer.isPrepared)
        {
            cancellationToken.ThrowIfCancellationRequested(); // Check for cancellation
            await Task.Yield(); // Wait for one frame
        }
        // Rewinds and pauses once prepared, so the following Play starts from the beginning.
        videoPlayer.time = 0;
        videoPlayer.Pause();
        isPreparing = false;
    }

    private void UpdateSpriteState(bool isPlaying)
    {
        // Shows pause while playing and play otherwise.
        Sprite newSprite = isPlaying ? pauseSprite : playSprite;
        if (imageButtonToggleVideo.sprite != newSprite) imageButtonToggleVideo.sprite = newSprite;
    }

    private void OnDestroy()
    {
        // Unsubscribe from video events if necessary
        videoPlayer.loopPointReached -= OnVideoEnd;
    }
}
