/*
 * Writes and reads the current user id as a single binary int in a file under persistentDataPath.
 * Save writes only userId from the linked LoginDataSO. Load reads those four bytes back and only
 * logs them. savePath is set in Awake, so both methods need Awake to have run first.
 */
using UnityEngine;
using System.IO;

public class LoginSave : MonoBehaviour
{
    [SerializeField] LoginDataSO _loginDataSO;

    string savePath;

    private void Awake()
    {
        savePath = Path.Combine(Application.persistentDataPath, "loginSaveFile");
    }


    private void Save()
    {
        using (BinaryWriter writer = new BinaryWriter(File.Open(savePath, FileMode.Create)))
        {
            writer.Write(_loginDataSO.loginData.userId);
            MyDebug.Log("Writing: " + _loginDataSO.loginData.userId);
        }
    }

    private void Load()
    {
        using (BinaryReader reader = new BinaryReader(File.Open(savePath, FileMode.Open)))
        {
            // ReadInt32 needs four bytes; a shorter or empty file makes it throw.
            string datatoLoad = reader.ReadInt32().ToString();
            MyDebug.Log("Reading: " + datatoLoad);
        }
    }
}
