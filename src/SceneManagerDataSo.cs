/*
 * A ScriptableObject asset of scene flags and info-point scale factors; the image factor
 * multiplies an image info point's prefab scale once, the first time it is shown.
 */
using Unity.XR.CoreUtils;
using UnityEngine;

[CreateAssetMenu(fileName = "SceneManagerDataSO", menuName = "FileData/SceneManagerDataSO")]
public class SceneManagerDataSo : ScriptableObject
{
    public bool considerInfoPointExample;
    public bool calculateDecriptionTime;
    public bool allowSimultaneousPlayback;

    public float infoPointScaleFactorForImage = 1f;
    public float infoPointScaleFactorForVideo = 1f;
}
