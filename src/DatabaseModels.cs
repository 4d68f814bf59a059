using UnityEngine;
using SQLite.Attributes;

/// <summary>
/// UserInDB
/// </summary>
public class UserInDB
{
    [PrimaryKey]
    public int Id { get; set; }
    public string DeviceId { get; set; }
    public string DbVersion { get; set; }

    public UserInDB() { }
}

/// <summary>
/// class for storing the .Vbook in the database
/// </summary>
public class VbookInDB
{
    [PrimaryKey]
    public int Id { get; set; }
    public int ProjectId { get; set; }
    public string Title { get; set; }
    public string Size { get; set; }
    public string Author { get; set; }
    public string Version { get; set; }
    public string Filename { get; set; } // percorso del file locale nella cache
    public uint CRC32 { get; set; } // CRC32 del file del cloud
    public long FileSize { get; set; } // Dimensione del file del cloud
    public long TimeStamp { get; set; } // Timestamp UTC in millisecondi del file del cloud
    public bool IsValid { get; set; } // Campo per indicare se il file è valido
    public int SavedSceneNumber { get; set; } // Campo per salvare l'ultima scena visitata

    public VbookInDB() { }
}

/// <summary>
/// class for storing in the database the info reguarding the temp unpacking
/// </summary>
public class TempVbookInDB
{
    [PrimaryKey]
    public int Id { get; set; }
    public int ProjectId { get; set; }
    public string TempDataVersion { get; set; }
    public string TempDirectoryPath { get; set; }// Percorso della cartella temporanea del file
    public long TimeStamp { get; set; } // Timestamp UTC in millisecondi del file del cloud

    public TempVbookInDB() { }
}
