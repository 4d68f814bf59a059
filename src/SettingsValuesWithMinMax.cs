/*
 * One slider row of the settings menu. InitializeContentValue fills the labels and slider from a
 * SliderInitParams. Dragging only updates the shown number, and releasing pushes the value to the
 * ISettingsValues owner through SetValue. Release arrives through OnEndDrag on VR and through
 * OnPointerUp elsewhere, so each platform commits once per release.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsValuesWithMinMax : MonoBehaviour
{
    [SerializeField] private FileManagersDataSO fileManagersDataSO;

    [HideInInspector] private int index;
    [HideInInspector] private string valueName;

    public ScrollRect descriptionScrollRect;

    public Slider valueSlider;

    [SerializeField] private TMP_Text valueNameText;
    [SerializeField] private TMP_Text valueDescriptionText;
    [SerializeField] private TMP_Text valueMinText;
    [SerializeField] private TMP_Text currentSliderValueText;
    [SerializeField] private TMP_Text valueMaxText;
    [SerializeField] private Button resetButton;

    private ISettingsValues settings;
    private float sliderValue;
    private float previousValue;
    private float defaultValue;

    public void InitializeContentValue(SliderInitParams param)
    {
 
        settings = param.Settings;
        index = param.Index;
        valueName = param.Name;

        valueNameText.text = param.Name;
        valueDescriptionText.text = param.Description;
        valueMinText.text = param.Min.ToString();
        valueMaxText.text = param.Max.ToString();
        sliderValue = param.Current;
        currentSliderValueText.text = param.Current.ToString();
        previousValue = param.Current;
        valueSlider.minValue = param.Min;
        valueSlider.maxValue = param.Max;
        valueSlider.value = param.Current;
        defaultValue = param.DefaultValue;

        // The button is switched off here only when the start value already equals the default;
        // otherwise it keeps the state set on the prefab.
        if (param.Current == param.DefaultValue)
        {
            if (resetButton.interactable)
            {
                resetButton.interactable = false;
            }
        }

        // A blank or whitespace-only description hides the whole scroll area.
        if (string.IsNullOrWhiteSpace(param.Description))
        {
            descriptionScrollRect.gameObject.SetActive(false);
        }
    }

    public void SetFloatValue()
    {
        if (settings != null)
        {
            // The value sent is the rounded sliderValue, while the reset check below compares the
            // raw slider value to the default.
            currentSliderValueText.text = sliderValue.ToString();
            settings.SetValue(index, valueName, sliderValue);
            if (valueSlider.value != defaultValue)
            {
                if (!resetButton.interactable)
                {
                    resetButton.interactable = true;
                }
            }
            else
            {
                if (resetButton.interactable)
                {
                    resetButton.interactable = false;
                }
            }
        }
        else
        {
           MyDebug.LogError(name + " has inputSettingsValueVR ");
        }
    }


    /// <summary>
    /// Rounds to one decimal for display only: 2.37 gives Mathf.Round(23.7) = 24, times 0.1, so
    /// 2.4. Nothing reaches the settings owner until release.
    /// </summary>
    public void OnSliderValueChange()
    {
        // Limita a 1 decimale durante il movimento dello slider
        sliderValue = Mathf.Round(valueSlider.value * 10f) * 0.1f;
        currentSliderValueText.text = sliderValue.ToString("F1");
    }

    public void OnEndDrag()
    {
        // Per VR: chiamato quando l'utente rilascia lo slider
        if (fileManagersDataSO.currentPlatform != AppPlatform.isVr)
            return;

        CheckAndCallSetValue();
    }

    public void OnPointerUp()
    {
        // Per PC/Mobile: chiamato quando l'utente rilascia il click/touch
        if (fileManagersDataSO.currentPlatform == AppPlatform.isVr)
            return;

        CheckAndCallSetValue();
    }

    private void CheckAndCallSetValue()
    {
        // Moves under 0.001 from the last committed value are ignored, so a click that leaves the
        // slider in place sends nothing.
        if (Mathf.Abs(valueSlider.value - previousValue) > 0.001f)
        {
            previousValue = valueSlider.value;
            SetFloatValue();
        }
    }

    /// <summary>
    /// Returns at once if the slider is already at the default. Otherwise it sets previousValue to
    /// the default before committing, so a later release sees no change.
    /// </summary>
    public void Reset()
    {
        if (valueSlider.value == defaultValue)
        {
            return;
        }

        valueSlider.value = defaultValue;
        previousValue = defaultValue;
        resetButton.interactable = false;
        SetFloatValue();
    }

}
