/*
 * Keeps music and audiobook from playing together. When one of the two buttons is toggled, the
 * other's audio is toggled as well, but only if a button started it and that button is
 * interactable. Nothing happens when the scene data allows simultaneous playback.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioConflictManager : MonoBehaviour
{
    [SerializeField] FileManagersDataSO fileManagersDataSO;
    [SerializeField] private AudioButton audioBookAudioButtonScript;
    [SerializeField] private AudioButton musicaudioButtonScript;
    private Button audioBookbutton;
    private Button musicButton;
    AudioManager audioManager;

    void Awake()
    {
        // Needs an AudioManager on the same GameObject, whose flags tell whether each audio was
        // started by its button.
        audioManager = GetComponent<AudioManager>();
    }

    void Start()
    {
        // Trova i pulsanti nella scena
        audioBookbutton = audioBookAudioButtonScript.GetComponent<Button>();
        musicButton = musicaudioButtonScript.GetComponent<Button>();
    }

    public void OnToggleMusicButton()
    {
        if (fileManagersDataSO.sceneManagerDataSO.allowSimultaneousPlayback) 
            return;

        if (audioManager.audioBookIsPlayedByButton && audioBookbutton.interactable)
        {
            audioBookAudioButtonScript.ToggleAudio(); // Esegui il toggle su audioBook
        }
    }

    public void OnToggleAudioBookButton()
    {
        if (fileManagersDataSO.sceneManagerDataSO.allowSimultaneousPlayback)
            return;

        if (audioManager.musicIsPlayedByButton && musicButton.interactable)
        {
            musicaudioButtonScript.ToggleAudio(); // Esegui il toggle su music
        }
    }
}
