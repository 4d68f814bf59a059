using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the reading text and the settings preview at the same size, clamped to the min and max
/// range.
/// </summary>
public class FontSizeController : MonoBehaviour
{
    [SerializeField]
    private TMP_Text textMeshPro;
    [SerializeField]
    private TMP_Text textSettingsExample;
    [SerializeField]
    private Button increaseButton;
    [SerializeField]
    private Button decreaseButton;

    [SerializeField]
    private GameObject middlecontainer;

    [SerializeField]
    private float fontSizeStep = 1.0f;
    [SerializeField]
    private float minFontSize = 5f;
    [SerializeField]
    private float maxFontSize = 50f;

    public void IncreaseFontSize()
    {
        // Aumenta la dimensione solo se non supera il valore massimo
        textMeshPro.fontSize = Mathf.Clamp(textMeshPro.fontSize + fontSizeStep, minFontSize, maxFontSize);
        textSettingsExample.fontSize = textMeshPro.fontSize;
        UpdateButtonInteractivity();
    }

    public void DecreaseFontSize()
    {
        // Riduci la dimensione solo se non scende sotto il valore minimo
        textMeshPro.fontSize = Mathf.Clamp(textMeshPro.fontSize - fontSizeStep, minFontSize, maxFontSize);
        textSettingsExample.fontSize = textMeshPro.fontSize;
        UpdateButtonInteractivity();
    }

    /// <summary>
    /// Buttons are disabled at the range limits and both are off while the text is empty or only
    /// whitespace.
    /// </summary>
    private void UpdateButtonInteractivity()
    {
        //O il TTM pro di testo è nullo o vuoto, disabilito entrambi i pulsanti
        if (IsScrollViewTextNullEmptyOrWhiteSpace())
        {
            decreaseButton.interactable = false;
            increaseButton.interactable = false;
            return;
        }
        // Disable decrease button if font size is at the minimum
        decreaseButton.interactable = textMeshPro.fontSize > minFontSize;

        // Disable increase button if font size is at the maximum
        increaseButton.interactable = textMeshPro.fontSize < maxFontSize;
    }

    private bool IsScrollViewTextNullEmptyOrWhiteSpace()
    {
        return string.IsNullOrWhiteSpace(textMeshPro.text) || textMeshPro.text.Equals(string.Empty);
    }

    /// <summary>
    /// When the middle container is hidden in the hierarchy, both buttons stay disabled regardless
    /// of the font size.
    /// </summary>
    public void UpdateButtonsByMiddleState()
    {
        if (middlecontainer.activeInHierarchy)
        {
            UpdateButtonInteractivity();
        }
        else
        {
            decreaseButton.interactable = false;
            increaseButton.interactable = false;
        }
    }
}
