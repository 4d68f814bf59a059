using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encrypts a file with AES-CBC and PKCS7 using a 16-byte UTF-8 key and the shared static IV.
/// FileDecryptor reads it back given the same key and IV bytes.
/// </summary>
public class FileEncryptor
{
    public static string fileEncryptedPath;

    // Chiave IV (Initialization Vector) fissa a 16 caratteri
    public static string iv = "IV_PLACEHOLDER16";

    public static void EncryptFile(string inputFile, string outputFile, string key)
    {
        string directoryPath = Path.GetDirectoryName(outputFile);

        // A bare file name yields an empty directory, so nothing is created.
        if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }


        using (Aes aes = Aes.Create())
        {
            // Verifica che la chiave sia lunga 16 byte (128 bit)
            if (Encoding.UTF8.GetByteCount(key) != 16)
            {
                throw new CryptographicException(
                    "La chiave fornita non è valida per la cifratura AES-128.");
            }

            aes.Key = Encoding.UTF8.GetBytes(key);  // Conversione della chiave stringa in bytes
            aes.IV = Encoding.UTF8.GetBytes(iv);  // Utilizzo della chiave IV fissa
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            // Cifratura del file e salvataggio in un nuovo file
            using (FileStream fsOutput = new FileStream(outputFile, FileMode.Create))
            {
                using (CryptoStream cs =
                       new CryptoStream(fsOutput, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    using (FileStream fsInput = new FileStream(inputFile, FileMode.Open))
                    {
                        fsInput.CopyTo(cs); // Cifra il contenuto del file ed esporta il file cifrato
                    }
                }
            }
        }

        // Set only after every stream is closed. If an exception is thrown it keeps its previous
        // value.
        fileEncryptedPath = Path.GetFullPath(outputFile);
    }
}
