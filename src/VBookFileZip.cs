/*
 * Target devices and merge error kinds; None is each enum's default value.
 */
using UnityEngine;

[System.Serializable]
public enum TargetDevice
{
    None, VR, iOS, Android, Windows, Mac
}

public enum MergeErrorType
{
    None, IOError, Permission, PathTooLong, DirectoryNotFound, Unexpected
}
