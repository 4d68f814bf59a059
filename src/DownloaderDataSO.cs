using UnityEngine;

/// <summary>
/// Represents a ScriptableObject that encapsulates various settings and configuration data for downloading operations.
/// </summary>
[CreateAssetMenu(fileName = "DownloaderDataSO", menuName = "FileData/DownloaderDataSO")]
public class DownloaderDataSO : ScriptableObject
{
    /// <summary>
    /// Attiva o disattiva l'uso di un blocco minimo in MB per il download.
    /// </summary>
    public bool useBlockSizeMinOnly;

    /// <summary>
    /// Determina se utilizzare il progress bar panel durante il download.
    /// </summary>
    public bool useProgressBarPanel = true;

    /// <summary>
    /// Indica se il download deve utilizzare un valore percentuale per calcolare la blockSize.
    /// </summary>
    public bool downloadUsingPercentage = true;

    /// <summary>
    /// Inserisci la percentuale utilizzata per determinare la blockSize.
    /// </summary>
    [SerializeField]
    [Min(0.01f)]
    public float blockSizePercentage = 0.02f;

    /// <summary>
    /// Imposta la dimensione minima della blockSize (in MB).
    /// </summary>
    [SerializeField]
    [Min(1)]
    public int blockSizeMinMB = 10;

    /// <summary>
    /// Imposta la dimensione massima della blockSize (in MB).
    /// </summary>
    [SerializeField]
    [Min(1)]
    public int blockSizeMaxMB = 20;

    /// <summary>
    /// Imposta il timeout massimo per il download.
    /// </summary>
    public float timeoutInSeconds = 60f;
}
