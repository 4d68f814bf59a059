using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using DirectoryInfo = System.IO.DirectoryInfo;
using File = System.IO.File;
using FileInfo = System.IO.FileInfo;
using Path = System.IO.Path;

/// <summary>
/// File helpers. Most take a name that is combined with persistentDataPath; some take a full path.
/// </summary>
public class FileUtilities : MonoBehaviour
{
    private FileUtilities me;

    void Awake()
    {
        me = this;
    }

    public static async Task WriteFileInChunksAsync(string filePath, byte[] decryptedBytes, int chunkSize)
    {
        // FileMode.Create overwrites an existing file. A chunkSize of zero or less would never
        // advance the loop.
        using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            // Scrivi il file in blocchi
            int bytesWritten = 0;
            while (bytesWritten < decryptedBytes.Length)
            {
                int remainingBytes = decryptedBytes.Length - bytesWritten;
                int currentChunkSize = Math.Min(chunkSize, remainingBytes);
                await fileStream.WriteAsync(decryptedBytes, bytesWritten, currentChunkSize);
                bytesWritten += currentChunkSize;
            }          
        }   
    }

    public static async Task<string> ComputeFileHashAsync(string fileName)
    {
        string filePath = Path.Combine(Application.persistentDataPath, fileName);

        // Verifica che il file esista
        if (!File.Exists(filePath))
        {
            // Returns an empty string both for a missing file and for any failure, so callers
            // cannot tell the two apart.
            return string.Empty;
        }

        // Esegui il calcolo dell'hash in un thread separato
        try
        {
            return await Task.Run(async () =>
            {
                try
                {
                    // The hash is fed in 1 MB blocks, so the whole file never has to sit in
                    // memory.
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        using (FileStream stream = new FileStream(
                                   filePath,
                                   FileMode.Open,
                                   FileAccess.Read,
                                   FileShare.Read, // Condivisione del file durante il read
                                   1024 * 1024,
                                   FileOptions.Asynchronous))
                        {
                            byte[] buffer = new byte[1024 * 1024];
                            int bytesRead;

                            while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                sha256.TransformBlock(buffer, 0, bytesRead, null, 0);
                            }

                            // An empty final block completes the hash after the last data block.
                            sha256.TransformFinalBlock(buffer, 0, 0);

                            // Converti l'hash in stringa esadecimale
                            return BitConverter.ToString(sha256.Hash).Replace("-", "").ToLower();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Errore durante il calcolo dell'hash: " + ex.Message);
                    return string.Empty;
                }
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine("Errore nell'esecuzione asincrona: " + ex.Message);
            return string.Empty;
        }
    }

    public static async Task<uint> ComputeFileCRC32Async(string fileName)
    {
        string filePath = Path.Combine(Application.persistentDataPath, fileName);

        if (!File.Exists(filePath))
        {
            // Zero stands for a missing or unreadable file, but it is also a possible CRC value.
            return 0;
        }

        try
        {
            return await Task.Run<uint>(() =>
            {
                try
                {
                    using (FileStream stream = new FileStream(
                               filePath,
                               FileMode.Open,
                               FileAccess.Read,
                               FileShare.Read,
                               1024 * 1024,
                               FileOptions.Asynchronous))
                    {
                        // The register starts at all ones and is inverted at the end, the usual
                        // CRC-32 convention.
                        uint crc = 0xFFFFFFFF;
                        byte[] buffer = new byte[1024 * 1024];
                        int bytesRead;

                        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            for (int i = 0; i < bytesRead; i++)
                            {
                                // Handles one byte per step through the table, shifting out the
                                // low byte of the register.
                                crc = (crc >> 8) ^ Crc32Table[(crc ^ buffer[i]) & 0xFF];
                            }
                        }

                        return ~crc;
                    }
                }
                catch
                {
                    return 0;
                }
            });
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// The table is built once when the class is first used.
    /// </summary>
    private static readonly uint[] Crc32Table = GenerateCrc32Table();

    private static uint[] GenerateCrc32Table()
    {
        var table = new uint[256];
        for (uint i = 0; i < 256; i++)
        {
            uint crc = i;
            for (int j = 0; j < 8; j++)
            {
                // 0xEDB88320 is the reflected CRC-32 polynomial, so bits are processed from the
                // least significant end.
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }

            table[i] = crc;
        }

        return table;
    }

    public static async Task<long> GetFileSizeAsync(string fileName)
    {
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        return await Task.Run(() =>
        {
            try
            {
                // -1 means missing or unreadable, so an empty file is told apart by its size of 0.
                return File.Exists(filePath) ? new FileInfo(filePath).Length : -1;
            }
            catch
            {
                return -1;
            }
        });
    }

    public static async Task<long> GetFileTimestampAsync(string fileName)
    {
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        return await Task.Run(() =>
        {
            try
            {
                // A Windows FILETIME in UTC: 100-nanosecond ticks since 1601. -1 means missing or
                // unreadable.
                return File.Exists(filePath) 
                    ? new FileInfo(filePath).LastWriteTimeUtc.ToFileTimeUtc() 
                    : -1;
            }
            catch
            {
                return -1;
            }
        });
    }

    /// <summary>
    /// Genera una stringa combinando nome_file e dimensione per ogni file nella cartella ed anche le eventuali sottocartelle.
    /// path es: string folderPath = Path.Combine(Application.persistentDataPath, folderName); 
    /// </summary>
    /// <param name="folderPath"></param>
    /// <returns></returns>
    public static async Task<string> GenerateFolderDataAsync(string folderPath)
    {
        // Controlla che la cartella esista
        if (!Directory.Exists(folderPath))
        {
            return string.Empty;
        }
        
        // Esegui tutto fuori dal main thread
        string[] fileData = await Task.Run(() =>
        {
            // Each entry is the file name with its byte length appended, with no separator:
            // "a.txt" with 12 bytes gives "a.txt12". Folders are not part of it, so the same name
            // in two subfolders gives repeated entries.
            return Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories) // Ottieni tutti i file, anche nelle sottocartelle
                .Select(f => Path.GetFileName(f) + new FileInfo(f).Length.ToString()) // Concatenazione di nome e dimensione
                .OrderBy(s => s) // Ordina alfabeticamente per garantire la coerenza
                .ToArray(); // Converti in array
        });

        // Restituisci i dati concatenati con una virgola
        return string.Join(",", fileData);
    }

    
    /// <summary>
    /// Elimina un file o una cartella in modo sincrono, attendendo finché non viene completata l'operazione.
    /// </summary>
    /// <param name="path">Il percorso del file o della cartella da eliminare.</param>
    /// <returns>true se il file o la cartella è stato eliminato con successo, false se c'è stato un errore.</returns>
    public static async Task<bool> WaitUntilFileOrDirectoryIsDeleted(string path, int maxRetries = 10, int delayMs = 50)
    {
        int attempts = 0;

        // Controlla se il percorso è un file o una cartella
        bool isFile = File.Exists(path);
        bool isDirectory = Directory.Exists(path);

        // Ciclo finché il file o la cartella esiste e non si è raggiunto il numero massimo di tentativi
        while ((isFile && File.Exists(path) || isDirectory && Directory.Exists(path)) && attempts < maxRetries)
        {
            try
            {
                // Se è un file, prova a eliminarlo
                if (isFile)
                {
                    File.Delete(path);
                }
                // Se è una cartella, prova a eliminarla
                else if (isDirectory)
                {
                    Directory.Delete(path, true);
                }
               
                // The wait lets the file system finish the delete before the existence check in
                // the next pass.
                await Task.Delay(delayMs);
            }
            catch (IOException)
            {
                MyDebug.LogWarning("Error deleting file or directory");
                await Task.Delay(delayMs);
            }
            attempts++;
        }

        // Se il file o la cartella non esiste più, l'eliminazione è riuscita
        return !(isFile ? File.Exists(path) : Directory.Exists(path));
    }

    public static async Task<bool> WaitUntilFileOrDirectoryIsDeletedWithExclusion(string path, int maxRetries = 10, int delayMs = 50, List<string> exclusions = null)
    {
        int attempts = 0;
        
        bool isFile = File.Exists(path);
        bool isDirectory = Directory.Exists(path);
        
        while ((isFile && File.Exists(path) || isDirectory && Directory.Exists(path)) && attempts < maxRetries)
        {
            try
            {
                // Verifica se il percorso è un file o una directory
                if (isFile)
                {
                    File.Delete(path); // Elimina il file
                }
                else if (isDirectory)
                {
                    var dirInfo = new DirectoryInfo(path);

                    // Elimina file nella directory
                    foreach (var file in dirInfo.GetFiles())
                    {
                        // Exclusions are matched against names directly inside the root only, not
                        // against deeper paths.
                        if (exclusions == null || !exclusions.Contains(file.Name))
                        {
                            file.Delete();
                        }
                    }

                    // Elimina sottocartelle
                    foreach (var subDir in dirInfo.GetDirectories())
                    {
                        if (exclusions == null || !exclusions.Contains(subDir.Name))
                        {
                            subDir.Delete(true); // Elimina ricorsivamente
                        }
                    }

                    // Once everything left is excluded the work is done: the root is removed only
                    // when nothing is left in it, and kept (as a success) when it holds excluded entries.
                    if (dirInfo.GetFileSystemInfos().All(f => exclusions != null && exclusions.Contains(f.Name)))
                    {
                        if (dirInfo.GetFileSystemInfos().Length > 0) return true;

                        // Elimina solo la cartella root, se vuota
                        Directory.Delete(path, false);
                    }
                }

                await Task.Delay(delayMs);
            }
            catch (IOException)
            {
                MyDebug.LogWarning("Error deleting file or directory");
                await Task.Delay(delayMs);
            }
            attempts++;
        }
        
        // Verifica finale per assicurarsi che il path sia stato completamente eliminato
        return !(isFile ? File.Exists(path) : Directory.Exists(path));
    }
    
    /// <summary>
    /// A letter shift that depends on position; encode and decode with the same name length reverse
    /// each other. For "ab": a moves by 2 to c, b moves by 3 to e.
    /// </summary>
    public static string MaskFileName(string fileName, bool encode)
    {
        StringBuilder result = new StringBuilder();
        int fileNameLength = fileName.Length;
        int alphabetSize = 26; // Considereremo solo lettere (maiuscole e minuscole)

        for (int i = 0; i < fileName.Length; i++)
        {
            char currentChar = fileName[i];

            // Controlla solo le lettere dell'alfabeto
            if (char.IsLetter(currentChar))
            {
                // Determina l'offset in base alla posizione del carattere
                int offset = fileNameLength + i; // Usando l'indice per variabilità
                char baseChar = char.IsUpper(currentChar) ? 'A' : 'a'; // Determina se è maiuscolo o minuscolo

                // Calcola la nuova lettera in base all'offset
                int shiftedChar = (currentChar - baseChar + (encode ? offset : -offset) % alphabetSize + alphabetSize) % alphabetSize;

                result.Append((char)(baseChar + shiftedChar));
            }
            else
            {
                result.Append(currentChar); // I caratteri non alfabetici rimangono inalterati
            }
        }

        return result.ToString();
    }
}
