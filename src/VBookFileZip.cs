using UnityEngine;

[System.Serializable]
public enum TargetDevice
{
    /// <summary>
    /// None is the default value, so an unset field means no device chosen.
    /// </summary>
    None, VR, iOS, Android, Windows, Mac
}

public enum MergeErrorType
{
    None, IOError, Permission, PathTooLong, DirectoryNotFound, Unexpected
}
