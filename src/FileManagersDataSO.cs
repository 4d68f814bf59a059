/*
 * A ScriptableObject asset that gathers app-wide settings and links to the downloader and
 * scene-manager setting assets; the image manager and the local file list read their values
 * through a serialized reference.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FileManagersDataSO", menuName = "FileData/FileManagersDataSO")]
public class FileManagersDataSO : ScriptableObject
{

    [Header("Build settings")]
    public AppPlatform currentPlatform;

    [Header("File Managers DATA SO")]
    public DownloaderDataSO downloaderDataSO;
    public SceneManagerDataSo sceneManagerDataSO;

    public bool shouldNeverSleepEnabled = true;
    public bool shouldRunInBackGroundEnabled = true;

    [Header("Local Pagination")]
    public int itemsPerPageForLocalVbooks = 16;

    [Header("Tooltip data")]
    public Vector3 offsetWorldSpace = new Vector3(0, -0.35f, 0);
    public Vector3 offsetOverlaySpace = new Vector3(20, -100, 0);

    [Header("Masking data file names")]
    //Solo per il debug
    public bool maskUrlFileName = true;
    public bool maskLocalFileName = true;

    [Header("Database data")]
    public string databaseName = "secureDB.db";
}
