/*
 * Asset holding the last fetched page of remote books, shared between controllers.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RemoteUserBooksData", menuName = "Vbooks/RemoteUserBooksData")]
public partial class RemoteUserVbooksSO : ScriptableObject
{
    public RemoteUserVbooksData remoteUserVbooksData;
}
