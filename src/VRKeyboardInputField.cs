using TMPro;
using UnityEngine;

/// <summary>
/// Switches the input field content type so the VR keyboard shows a usable key layout.
/// </summary>
public class VRKeyboardInputField : MonoBehaviour
{
    TMP_InputField vrInputField;

    private void Awake()
    {
        vrInputField = GetComponent<TMP_InputField>();
    }

    /// <summary>
    /// If I want avoid that, when keyboard appears, the user has 'Return' button that does nothing, 
    /// I will set contentType to DecimalNumber (you can add a digit using return button) when page number 
    /// is opened and to IntegerNumber (decimal symbol is not present) when is closed.
    /// </summary>
    public void ChangeVRKeyboardInputContentType(TMP_InputField.ContentType inputContentType)
    {
        if(vrInputField != null && vrInputField.contentType != inputContentType)
        {
            vrInputField.contentType = inputContentType;
            // Refreshes the shown text, which otherwise keeps the old formatting until the next
            // edit.
            vrInputField.ForceLabelUpdate();
        }
    }
}
