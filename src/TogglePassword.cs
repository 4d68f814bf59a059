/*
 * Shows or hides the characters of a password field behind an eye icon. Each call flips the
 * visible flag, switches the field between the Standard and Password content types, refreshes the
 * label and swaps the sprite. It then has the InputContentTypeEventRaiser raise its event:
 * Standard when revealing, and the content type of the raiser's own input field when hiding.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TogglePassword : MonoBehaviour
{
    [SerializeField]
    private Image eyePasswordImage;
    [SerializeField]
    private Sprite hidePasswordSprite;
    [SerializeField]
    private Sprite showPasswordSprite;
    [SerializeField]
    private TMP_InputField passwordInputField;
    /// <summary>
    /// Starts false, matching a field masked as Password, so the first toggle reveals the text.
    /// </summary>
    private bool isPasswordVisible = false;
    private InputContentTypeEventRaiser inputContentTypeEventRaiser;

    private void Start()
    {
        // Looked up on the same GameObject; TogglePasswordMask expects it to be there.
        inputContentTypeEventRaiser = GetComponent<InputContentTypeEventRaiser>();
    }

    public void TogglePasswordMask()
    {
        isPasswordVisible = !isPasswordVisible;
        // Cambia la modalità di input per consentire di visualizzare o nascondere i caratteri.
        passwordInputField.contentType = isPasswordVisible ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
        // Aggiorna il testo per applicare il cambiamento
        passwordInputField.ForceLabelUpdate();

        eyePasswordImage.sprite = isPasswordVisible ? showPasswordSprite : hidePasswordSprite;
        if (isPasswordVisible)
        {
            inputContentTypeEventRaiser.RaiseResetInputContentType();
        }
        else
        {
            inputContentTypeEventRaiser.RaiseChangeInputContentType();
        }
    }
}
