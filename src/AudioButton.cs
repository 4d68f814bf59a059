using UnityEngine;
using UnityEngine.UI;

public class AudioButton : MonoBehaviour //in questo script valido sia per il pulsante audio music che audiobook trovi la gestione delle immagini che cambiano al click e del singolo toggle del pulsante audio stesso
{
    [SerializeField] TypeOfAudio typeOfAudio; //tipo settato dall'inspector: pulsante per l'audio della musica o per l'audiobook, in base alla scelta accende e spegne direttamente la musica o l'audiobook
    [SerializeField] Sprite audioOnSprite;
    [SerializeField] Sprite audioOffSprite;
    [SerializeField] AudioManager audioManager;
    [SerializeField] AudioPlayerUI audioBookPlayerUI;

    Image buttonImage;

    void Awake()
    {
        buttonImage = GetComponent<Image>();
    }

    /// <summary>
    /// Flips the chosen audio's flag and hands the new state to AudioManager, then refreshes the
    /// sprite.
    /// </summary>
    public void ToggleAudio()
    {
        if (typeOfAudio == TypeOfAudio.Music) //qui vedi la parte relativa alla musica in cui settiamo il toggle, la gestiamo qui e la richimamiamo nella funzione del manager
        {
            audioManager.musicIsPlayedByButton = !audioManager.musicIsPlayedByButton;
            audioManager.ManageAudio(audioManager.audioSourceMusic, audioManager.musicButton, audioManager.musicIsPlayedByButton);
        }
        else if (typeOfAudio == TypeOfAudio.Audiobook) //uguale a sopra, solo che questa è per l'audiobook
        {
            audioManager.audioBookIsPlayedByButton = !audioManager.audioBookIsPlayedByButton;

            // The previous audiobook monitoring is cancelled before a new one starts, so only one
            // runs at a time.
            audioManager.CancelPreviousAudioBookTask();
            audioManager.ManageAudioWithMonitor(audioManager.audioSourceAudioBook, audioManager.audioBookButton, audioManager.audioBookIsPlayedByButton, audioManager.audioBookCancellationSource.Token);
        }

        UpdateButtonSprite(); //tutti e due i bottoni richiamano questa funzione per andare a settare il corretto sprite in base a quale dei 2 audio é attivo
    }

    public void UpdateButtonSprite() //cambia l'immagine del pulsante audio in base a se la sorgente relativa sta riproducendo
    {
        bool isPlaying = (typeOfAudio == TypeOfAudio.Music) ? audioManager.audioSourceMusic.isPlaying : audioManager.audioSourceAudioBook.isPlaying;

        // While audio is playing the button shows the "off" sprite, which is the action the next
        // click will take.
        buttonImage.sprite = isPlaying ? audioOffSprite : audioOnSprite;

        // The audiobook player panel is shown only while the audiobook is playing.
        if (typeOfAudio == TypeOfAudio.Audiobook)
        {
            if (isPlaying)
            {
                if (!audioBookPlayerUI.audioPlayerContainer.activeSelf)
                {
                    audioBookPlayerUI.audioPlayerContainer.SetActive(true);
                }
            }
            else
            {
                if (audioBookPlayerUI.audioPlayerContainer.activeSelf)
                {
                    audioBookPlayerUI.audioPlayerContainer.SetActive(false);
                }
            }
    
            audioBookPlayerUI.SetButtonSprite(!isPlaying);
        }
    }

}
