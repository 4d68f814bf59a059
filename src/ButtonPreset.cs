using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Preset button; it does nothing until SetPresetIndex has supplied the settings reference.
/// </summary>
public class ButtonPreset : MonoBehaviour
{
    public TMP_Text label; // Testo del pulsante
    public Outline outline;   // Effetto di evidenziazione
    public TMP_Text descriptionText; // Descrizione associata al preset
    public GameObject descriptionScrollViewGO;     // ScrollView della descrizione

    [HideInInspector]
    public int presetIndex;  // Indice del preset predefinito

    private InputSettings inputSettings;

    /// <summary>
    /// Configura l'indice del preset e il riferimento alle InputSettings.
    /// </summary>
    public void SetPresetIndex(int index, InputSettings settings, string buttonLabel)
    {
        presetIndex = index;
        inputSettings = settings;
        // The label is optional; the index and settings are stored even when there is none.
        if (label != null)
            label.text = buttonLabel;
    }

    /// <summary>
    /// Chiama ApplyPreset sulle InputSettings, passando questo pulsante.
    /// </summary>
    public void ChangePreset()
    {
        // A button clicked before setup only logs a warning and applies no preset.
        if (inputSettings != null)
        {
            inputSettings.ApplyPreset(this);
        }
        else
        {
            MyDebug.LogWarning("inputSettings è null");
        }
    }
}
