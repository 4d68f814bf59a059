using UnityEngine;

/// <summary>
/// Test helper that changes the stored auth token so that failed authentication can be tried out.
/// It does nothing unless istestWrongAuthTokenActive is set.
/// </summary>
public class TestAPi : MonoBehaviour
{
    public bool istestWrongAuthTokenActive;
    public GameObject testWrongTokenButton;

    [SerializeField] LoginController loginController;
    [SerializeField] LoginDataSO loginDataSO;
    [SerializeField] APIDataSO apidataSO;


    private void Start()
    {

        // The test button is shown only while the test flag is on and hidden otherwise.
        if (istestWrongAuthTokenActive)
        {
            if (testWrongTokenButton == null)
            {
                MyDebug.LogError("il test per il token errato è attivo ma il bottone che setta la variabile è null");
                return;
            }

            if (!testWrongTokenButton.activeInHierarchy)
            {
                testWrongTokenButton.SetActive(true);
            }
        }
        else
        {
            if (testWrongTokenButton != null)
            {
                if (testWrongTokenButton.activeInHierarchy)
                {
                    testWrongTokenButton.SetActive(false);
                }
            }
           
        }
    }

    /// <summary>
    /// Reads the stored token, changes only its last character and writes it back both in
    /// PlayerPrefs and in loginDataSO, so the two stay the same.
    /// </summary>
    public void SetAuthTokenToWrongValue()
    {
        if (!istestWrongAuthTokenActive)
        {
            return;
        }

        if (testWrongTokenButton == null)
        {
            MyDebug.LogError("Il test per il wrong token è attivo ma il bottone non è assegnato al component TestAPi");
            return;
        }


        // Salva DIRETTAMENTE il token modificato (senza usare la funzione del DataSO)
        string stringFromPlayerPrefs = PlayerPrefsUtility.GetAndDecryptStringFromBase64(apidataSO.AUTHTOKENkey);

        // An empty or missing token is left alone, because there is no last character to change.
        if (string.IsNullOrEmpty(stringFromPlayerPrefs))
        {
            MyDebug.LogWarning("token null o vuoto");
            return;
        }

        char lastchar = FindAdifferentchar(stringFromPlayerPrefs[stringFromPlayerPrefs.Length - 1]);

        string modifiedToken = stringFromPlayerPrefs.Substring(0, stringFromPlayerPrefs.Length - 1) + lastchar;

        MyDebug.LogWarning("Token Originale letto (lunghezza: " + stringFromPlayerPrefs.Length + ")");
        MyDebug.LogWarning("Token Modificato nell'ultimo carattere");

        // Salva DIRETTAMENTE in PlayerPrefs (come farebbe l'API quando restituisce UNAUTHORIZED)
        PlayerPrefsUtility.SaveAndEncryptStringToBase64(apidataSO.AUTHTOKENkey, modifiedToken);

        // Aggiorna anche l'authtoken dentro al loginDataSO
        loginDataSO.loginData.authToken = modifiedToken;


        MyDebug.LogWarning("Token salvato con valore errato solo per TEST");
    }

    /// <summary>
    /// Always returns a character different from c. Letters move to the next one, wrapping z to a
    /// and Z to A, and anything else becomes 'a'.
    /// </summary>
    private static char FindAdifferentchar(char c)
    {
        // Assicuriamoci che il carattere sia una lettera
        if (char.IsLetter(c))
        {
            // Se è 'z', restituiamo 'a', se è 'Z', restituiamo 'A'
            if (c == 'z') return 'a';
            if (c == 'Z') return 'A';

            // Altrimenti otteniamo la lettera successiva incrementando il carattere
            return (char)(c + 1);
        }

        // Se non è una lettera, restituiamo 'a' come default
        return 'a';
    }


}
