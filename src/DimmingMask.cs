using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Tints a 3D material or a UI Image. Opacity, hue and brightness come as 0 to 255 values and are
/// scaled to 0 to 1.
/// </summary>
public class DimmingMask : MonoBehaviour
{
    public Color initialColor;
    private Color currentColor;
    private float initialAlpha;
    private float initialBrightness;

    private Renderer dimmingRenderer;
    private Image dimmingImage;

    void Awake()
    {
        // Ottieni il componente Renderer (nel caso di oggetti 3D) o Image (nel caso di UI)
        dimmingRenderer = GetComponent<Renderer>();
        dimmingImage = GetComponent<Image>();
        // Hue and brightness keep this alpha until an opacity is set.
        initialAlpha = initialColor.a;

        // Se è un oggetto 3D, ottieni il colore dal materiale
        if (dimmingRenderer != null)
        {
            // Both branches start from initialColor and ignore the color already on the material
            // or Image.
            currentColor = initialColor; // Ottieni il colore del materiale
            Color.RGBToHSV(currentColor, out _, out _, out initialBrightness);
        }
        // Se è UI, ottieni il colore dell'Image
        else if (dimmingImage != null)
        {
            currentColor = initialColor; // Ottieni il colore dell'Image
            Color.RGBToHSV(currentColor, out _, out _, out initialBrightness);
        }
    }


    public void SetOpacity(float alpha) // Set the opacity of the dimming mask
    {
        // Alpha is not clamped: 128 gives about 0.5, and values over 255 pass through as above 1.
        alpha /= 255f;
        currentColor = new Color(currentColor.r, currentColor.g, currentColor.b, alpha);
        // Needs a Renderer; on a UI-only object this throws. Writes the color to the "_BaseColor"
        // property of a per-object material instance.
        dimmingRenderer.material.SetColor("_BaseColor", currentColor);

        // The stored alpha is reused by later hue and brightness changes, so those keep the chosen
        // opacity.
        initialAlpha = alpha;
    }

    public void SetColor(float value) // Set the color of the dimming mask
    {
        // Changes only the hue; saturation and value come from the current color. Example: 128
        // gives a hue of about 0.5.
        float newHue = Mathf.Clamp01(value / 255f);
        
        Color.RGBToHSV(currentColor, out _, out float currentSaturation, out float currentBrightness);
        Color newColor = Color.HSVToRGB(newHue, currentSaturation, currentBrightness);
        
        currentColor = new Color(newColor.r, newColor.g, newColor.b, initialAlpha);
        dimmingRenderer.material.SetColor("_BaseColor", currentColor);
    }

    public void SetBrightness(float brightness) // Set the brightness of the rendered scene
    {
        float newBrightness = Mathf.Clamp01(brightness / 255f);
        
        Color.RGBToHSV(currentColor, out float currentHue, out float currentSaturation, out float currentBrightness);
        // Saturation is held at 0.1 or more so that a grey color still has a hue after the change.
        currentSaturation = Mathf.Max(currentSaturation, 0.1f);
        Color newColor = Color.HSVToRGB(currentHue, currentSaturation, newBrightness);
        
        currentColor = new Color(newColor.r, newColor.g, newColor.b, initialAlpha);
        dimmingRenderer.material.SetColor("_BaseColor", currentColor);

        initialBrightness = newBrightness;
    }

    // METODI PER IMAGE (UI)
    public void SetImageOpacity(float alpha) // Set the opacity of the dimming mask
    {
        // Same as SetOpacity, but for the Image; when no Image is present, only the stored color
        // changes.
        alpha /= 255f;

        currentColor = new Color(currentColor.r, currentColor.g, currentColor.b, alpha);
        if (dimmingImage != null)
        {
            dimmingImage.color = currentColor;
        }

        initialAlpha = alpha;
    }
    
    public void SetImageColor(float value)  // Set the color of the dimming mask
    {
        float newHue = Mathf.Clamp01(value / 255f);
        
        Color.RGBToHSV(currentColor, out _, out float currentSaturation, out float currentBrightness);
        Color newColor = Color.HSVToRGB(newHue, currentSaturation, currentBrightness);
        
        currentColor = new Color(newColor.r, newColor.g, newColor.b, initialAlpha);
        if (dimmingImage != null)
        {
            dimmingImage.color = currentColor;
        }
    }

    public void SetImageBrightness(float brightness)  // Set the brightness of the rendered scene
    {
        float newBrightness = Mathf.Clamp01(brightness / 255f);
        
        Color.RGBToHSV(currentColor, out float currentHue, out float currentSaturation, out float currentBrightness);
        currentSaturation = Mathf.Max(currentSaturation, 0.1f);
        Color newColor = Color.HSVToRGB(currentHue, currentSaturation, newBrightness);
        
        currentColor = new Color(newColor.r, newColor.g, newColor.b, initialAlpha);
        if (dimmingImage != null)
        {
            dimmingImage.color = currentColor;
        }

        initialBrightness = newBrightness;
    }
}
