using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A single static current button keeps at most one background choice outlined at a time.
/// </summary>
public class ColorImageBackgroundButton : MonoBehaviour
{
    public Image image;
    public Outline outline;

    public BackgroundButtonType backgroundButtonType;

    [HideInInspector] public Color backgroundColor = Color.white; // Impostazione predefinita bianca
    [HideInInspector] public string imageType = string.Empty;
    [HideInInspector] public int imageButtonIndex;
    [HideInInspector] public int colorButtonIndex;

    private void Start()
    {
        // Se è attiva la modalità automatica e il pulsante è di tipo Auto, abilita l'outline
        if (CanvasBackgroundHandler.isAuto && backgroundButtonType == BackgroundButtonType.Auto)
        {
            outline.enabled = true; // Evidenzia il pulsante predefinito
            // Without this registration, the first manual choice would leave the Auto outline
            // switched on.
            CanvasBackgroundHandler.currentButton = this;
        }
    }

    public void SetBackgroundByButton()
    {
        // Disabilita l'outline del pulsante precedentemente selezionato
        if (CanvasBackgroundHandler.currentButton != null)
        {
            CanvasBackgroundHandler.currentButton.outline.enabled = false;
        }

        // Abilita l'outline per il pulsante corrente
        outline.enabled = true;

        // Aggiorna il pulsante corrente
        CanvasBackgroundHandler.currentButton = this;

        // Runs after the current button is updated, so the reset state is computed from the new
        // selection.
        CanvasBackgroundHandler.UpdateResetButtonState();

        if (backgroundButtonType == BackgroundButtonType.Auto)
        {
            CanvasBackgroundHandler.isAuto = true; // Imposta la modalità automatica
            CanvasBackgroundHandler.HandleDefaultVbookCanvasBackground();
        }
        else if (backgroundButtonType == BackgroundButtonType.Color)
        {
            CanvasBackgroundHandler.isAuto = false; // Disabilita la modalità automatica

            // Both the colour and the image type are stored for either kind, so the last choice is
            // fully recorded.
            CanvasBackgroundHandler.userImageType = imageType;
            CanvasBackgroundHandler.userColor = backgroundColor;

            CanvasBackgroundHandler.SetBackgroundColor(backgroundColor);
        }
        else if (backgroundButtonType == BackgroundButtonType.Image)
        {
            CanvasBackgroundHandler.isAuto = false;

            CanvasBackgroundHandler.userImageType = imageType;
            CanvasBackgroundHandler.userColor = backgroundColor;

            CanvasBackgroundHandler.SetBackgroundImage(imageType);
        }
    }
}
