using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RemoteUserVbooksData", menuName = "RemoteLocalization/RemoteLocalizationAssetData")]
public class RemoteUserVbooksSO : ScriptableObject
{
    public List<VBookData> remoteVbooks;
    public int currentIndexOfRemoteExtractedVbooks;
}
