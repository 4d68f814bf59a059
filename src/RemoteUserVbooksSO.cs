/*
 * Shared list of the user's remote vbooks plus an integer index into the extracted vbooks.
 */
using System.Collections.Generic;
using Priralio.VBook;
using UnityEngine;

public partial class RemoteUserVbooksSO : ScriptableObject
{
    public List<VBookModel> remoteVbooks;
    public int currentIndexOfRemoteExtractedVbooks;
}
