/*
 * Drives an audio player panel. Each frame, Update copies the source's playback position into a 0
 * to 1 slider and an elapsed/total time label. The slider, drag and play/pause callbacks write
 * back into the AudioSource. StartDrag and StopDrag bracket a seek: during the drag, Update stops
 * overwriting the slider and the source is muted, and on release the final slider value is applied
 * once. Each play/pause toggle reports the new pause state to the audio manager.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AudioPlayerUI : MonoBehaviour
{
    [SerializeField] private AudioManager audioManager;
    public AudioSource audioSource;
    public Slider timeSlider;
    public TMP_Text timeText;
    public Button playPauseButton;
    public Image playPauseIconImage;
    public GameObject audioPlayerContainer;

    [SerializeField] private bool rewindOnResumeIfEnded;

    public Sprite playSprite, pauseSprite;

    /// <summary>
    /// True between StartDrag and StopDrag, so Update does not overwrite the thumb the user is
    /// moving.
    /// </summary>
    private bool isDragging = false;

    void Start()
    {
        timeSlider.minValue = 0f;
        timeSlider.maxValue = 1f;

        if(audioPlayerContainer.activeSelf)
            audioPlayerContainer.SetActive(false);
    }

    void Update()
    {
        if (audioSource.clip != null && !isDragging)
        {
            // SetValueWithoutNotify keeps this per-frame sync from firing OnSliderChanged and
            // re-seeking the clip.
            timeSlider.SetValueWithoutNotify(audioSource.time / audioSource.clip.length);
            UpdateTimeText();
        }
    }

    public void OnSliderChanged(float value)
    {
        if (audioSource.clip == null || audioSource.clip.length <= 0) return;

        float newTime = Mathf.Clamp01(value) * audioSource.clip.length;
        // A value of 1 maps exactly to the clip length, so the seek is pulled back by 0.01 s to
        // stay inside the clip; for example, a 120 s clip seeks to 119.99 s.
        if (newTime >= audioSource.clip.length)
        {
            newTime = audioSource.clip.length - 0.01f;
        }

        audioSource.time = newTime;

        UpdateTimeText();
    }

    public void TogglePlayPause()
    {
        if (audioSource.isPlaying)
        {
            audioSource.Pause();
            SetButtonSprite(true);
            audioManager.SetAudiobookInPauseByAudioPlayer(true);

        }
        else
        {
            // Within 0.05 s of the end counts as finished, and with the option on, playback
            // restarts from zero.
            if (rewindOnResumeIfEnded && audioSource.clip != null && audioSource.time >= audioSource.clip.length - 0.05f)
            {
                audioSource.time = 0f;
            }

            audioSource.Play();
            SetButtonSprite(false);
            audioManager.SetAudiobookInPauseByAudioPlayer(false);
        }
    }

    public void SetButtonSprite(bool spritePlay)
    {
        if (spritePlay)
        {
            if(playPauseIconImage.sprite != playSprite)
                playPauseIconImage.sprite = playSprite;
        }
        else
        {
            if (playPauseIconImage.sprite != pauseSprite)
                playPauseIconImage.sprite = pauseSprite;
        }
    }

    private void UpdateTimeText()
    {
        if (audioSource.clip == null) return;

        int currentTime = Mathf.FloorToInt(audioSource.time);
        int totalTime = Mathf.FloorToInt(audioSource.clip.length);

        timeText.text = $"{FormatTime(currentTime)} / {FormatTime(totalTime)}";
    }

    /// <summary>
    /// Converts whole seconds to mm:ss, for example 125 gives 02:05. Minutes are not folded into
    /// hours, so 3725 gives 62:05.
    /// </summary>
    private string FormatTime(int seconds)
    {
        int minutes = seconds / 60;
        int secs = seconds % 60;
        return $"{minutes:00}:{secs:00}";
    }

    public void StartDrag()
    {
        isDragging = true;
        audioSource.mute = true;
    }
    public void StopDrag()
    {
        isDragging = false;
        audioSource.mute = false;
        OnSliderChanged(timeSlider.value);
    }
}
