/*
 * Sends a TMP input field's content type through a GameEvent, but only when the shared platform
 * data reports the VR platform. One method sends the field's current type, the other sends
 * Standard.
 */
using TMPro;
using UnityEngine;

public class InputContentTypeEventRaiser : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField inputField;
    [SerializeField]
    private FileManagersDataSO fileManagersDataSO;
    [SerializeField]
    private GameEvent changeInputContentTypeEvent;
    private void Start()
    {
    }

    public void RaiseChangeInputContentType()
    {
        if (fileManagersDataSO.currentPlatform == AppPlatform.isVr)
        {
            changeInputContentTypeEvent.Raise(inputField.contentType);
        }
    }

    public void RaiseResetInputContentType()
    {
        if (fileManagersDataSO.currentPlatform == AppPlatform.isVr)
        {
            changeInputContentTypeEvent.Raise(TMP_InputField.ContentType.Standard);
        }
    }
}
