using UnityEngine;
using System.IO;

/// <summary>
/// Test helper that copies persistentDataPath/Fake/anti_doto.dot to persistentDataPath, replacing
/// any existing file. It does nothing unless testFakeDeviceActive is set.
/// </summary>
public class TestFakeDeviceId : MonoBehaviour
{
    public bool testFakeDeviceActive;

    public void CopyFileToPersistentDataPath()
    {
        if (!testFakeDeviceActive)
        {
            return;
        }

        // Percorso del file fake (indipendentemente dalla piattaforma)
        string fakeFilePath = Path.Combine(Application.persistentDataPath, "Fake", "anti_doto.dot");

        // Percorso di destinazione
        string destinationPath = Path.Combine(Application.persistentDataPath, "anti_doto.dot");

        // Verifica se il file fake esiste
        if (File.Exists(fakeFilePath))
        {
            try
            {
                // Copia il file nella posizione di destinazione
                File.Copy(fakeFilePath, destinationPath, true);  // 'true' permette la sovrascrittura
                Debug.Log("File fake copiato con successo in: " + destinationPath);
            }
            catch (IOException ex)
            {
                Debug.LogError("Errore durante la copia del file fake: " + ex.Message);
            }
        }
        else
        {
            Debug.LogError("Il file fake di origine non esiste: " + fakeFilePath);
        }
    }
}
