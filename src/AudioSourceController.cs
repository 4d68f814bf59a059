using UnityEngine;

/// <summary>
/// Controls the volume of one AudioSource, taken from the Inspector or from the same GameObject.
/// </summary>
public class AudioSourceController : MonoBehaviour
{
    // Riferimento all'AudioSource assegnato all'oggetto
    [SerializeField]
    private AudioSource audioSource;

    private void Awake()
    {
        // Se non assegnato in Inspector, cerca l'AudioSource sull'oggetto
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        // Se non troviamo l'AudioSource, segnaliamo l'errore
        if (audioSource == null)
        {
            MyDebug.LogError("Nessun AudioSource assegnato in ispector o trovato su questo GameObject!" + gameObject.name);
        }
    }

    // Metodo per modificare il volume dell'AudioSource
    public void SetVolume(float volume)
    {
        // Without a source the call only logs a warning, so volume changes are dropped and nothing
        // throws.
        if (audioSource != null)
        {
            // Limita il volume tra 0 e 1
            audioSource.volume = Mathf.Clamp(volume, 0f, 1f);
        }
        else
        {
            Debug.LogWarning("AudioSource non disponibile, impossibile cambiare il volume in + " + gameObject.name);
        }
    }
}
