using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

/// <summary>
/// Decrypts an AES-CBC file with PKCS7 padding entirely into memory, reading chunckSize bytes at a
/// time.
/// </summary>
public class FileDecryptor
{
    public static bool calculateDecriptionTime = false;
    /// <summary>
    /// 1048576 is 1024 × 1024 bytes, i.e. 1 MB. A buffer of this size is allocated on every call.
    /// </summary>
    public static int chunckSize = 1048576;
    public static async Task<byte[]> DecryptFileToMemoryAsync(string inputFile, byte[] key,
        byte[] iv)
    {
        // Verifica che il percorso del file di input sia assoluto
        if (!Path.IsPathRooted(inputFile))
        {
            throw new ArgumentException("Il percorso del file di input deve essere assoluto.",
                nameof(inputFile));
        }

        // Verifica che il file da decifrare esista
        if (!File.Exists(inputFile))
        {
            throw new FileNotFoundException(
                "Il file specificato per la decriptazione non esiste.", inputFile);
        }

        // Inizio misurazione dei tempi
        System.Diagnostics.Stopwatch stopwatch = null;
        // Timing is optional. It covers the whole read and is logged once the last block is
        // decrypted.
        if (calculateDecriptionTime)
        {
            stopwatch = System.Diagnostics.Stopwatch.StartNew();
        }

        // Array di byte temporaneo per la decifratura
        byte[] decryptedData = null;

        // The finally clears the caller's key and iv arrays in place, on success or failure.
        // Callers must pass fresh copies for each call.
        try
        {
            // Crea un oggetto Aes in .NET Standard
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (var fileStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
                {
                    using (var cryptoStream = new CryptoStream(fileStream,
                               aes.CreateDecryptor(aes.Key, aes.IV), CryptoStreamMode.Read))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            byte[] buffer = new byte[chunckSize]; // Buffer di 1MB
                            int bytesRead;

                            // Legge i dati decifrati in maniera asincrona e li scrive nel MemoryStream
                            while ((bytesRead =
                                       await cryptoStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                await memoryStream.WriteAsync(buffer, 0, bytesRead);
                            }

                            // Fermare il timer quando la decifratura è completata
                            if (calculateDecriptionTime)
                            {
                                stopwatch.Stop();
                                UnityLogger.Log("Tempo di decriptazione di " + inputFile + " : " +
                                                stopwatch.ElapsedMilliseconds + " ms");
                            }

                            // Converte il MemoryStream in un array di byte
                            decryptedData = memoryStream.ToArray();
                        }
                    }
                }
            }
        }
        finally
        {
            // Pulizia della chiave e IV
            if (key != null)
            {
                Array.Clear(key, 0, key.Length);
            }

            if (iv != null)
            {
                Array.Clear(iv, 0, iv.Length);
            }
        }

        return decryptedData;
    }
}
