/*
 * Loads the saved graphics values and matches them against one shared list of adjustable
 * definitions. It builds a slider for each definition whose type maps to one of five containers.
 * Start waits for the settings file, then NormalizeAndSyncGraphicSettings leaves one saved entry
 * per definition, with both lists sorted by the same space-free name so that index i pairs them. A
 * slider placed in a container that carries a SliderGroupInteractivityHandler is also registered
 * with it. SetValue raises the definition's event and updates the saved entry by index, and the
 * save button writes the list back and colors the result text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

/// <summary>
/// A graphics value the user can adjust: its default entry, the slider range, the type that picks
/// its container, its text, and the event raised on change.
/// </summary>
[System.Serializable]
public class GraphicFloatValueToSetByUser
{
    public SettingsFloatValue graphicsFloatValueToSave;
    public float minValue;
    public float maxValue;
    public TypeOfGraphicSettings typeOfGraphicSettings;
    [TextArea] public string description;
    public GameEvent eventToRaiseForSetNewValue;
}

/// <summary>
/// Pairs a background button type with default indices for the color and image buttons.
/// </summary>
[System.Serializable]
public class CanvasBackGroundToSetByUser
{
    public BackgroundButtonType backgroundButtonType;
    public int defaultIndexButtonColor;
    public int defaultIndexButtonImage;
}


public class GraphicsSettings : MonoBehaviour, ISettingsValues
{
    [Header("Settings Data SO")]
    [SerializeField] SettingsSO settingsSO;

    [SerializeField] UIAppearanceDataSO uIAppearanceDataSO;

    [SerializeField] TMP_Text saveValueGraphicResultText;

    [SerializeField] GameObject graphicValueWithMinMaxPrefab;

    [SerializeField] Transform dimmingFullSceneCustomizationContainer;
    [SerializeField] Transform canvasBackgroundCustomizationContainer;
    [SerializeField] Transform dimming360CustomizationContainer;
    [SerializeField] Transform dimmingImageCustomizationContainer;
    [SerializeField] Transform dimmingVideoCustomizationContainer;

    [SerializeField] List<GraphicFloatValueToSetByUser> listOfGraphicFloatValuesSetByUserShared;

    /// <summary>
    /// Active definitions and saved values, paired by index once NormalizeAndSyncGraphicSettings
    /// has sorted both the same way.
    /// </summary>
    List<GraphicFloatValueToSetByUser> listOfFloatValuesSetByUser;
    List<SettingsFloatValue> listOfCurrentGraphicSettingsFloatValue;

    private async void Start()
    {
        // The settings must be loaded before LoadGraphicSettingsValues reads
        // SaverLoaderSettings.settings, and both lists must be ready before sliders are built.
        await SaverLoaderSettings.LoadSettings();

        LoadGraphicSettingsValues();

        InitializeValueToSetByUser();
    }

    public void LoadGraphicSettingsValues()
    {
        listOfCurrentGraphicSettingsFloatValue = SaverLoaderSettings.settings.graphicSettings.listOfCurrentGraphicsSettingsFloatValueSaved;

        // Every platform uses the same definition list. The sort later builds a new list, so this
        // serialized list keeps its order.
        listOfFloatValuesSetByUser = listOfGraphicFloatValuesSetByUserShared;

        NormalizeAndSyncGraphicSettings();
    }

    /// <summary>
    /// Example: definitions "Dimming Video" and "Dimming360", saved "DimmingVideo" twice and "Old".
    /// The second DimmingVideo is dropped, Old is removed, and Dimming360 is added with its
    /// default. Both lists then sort to Dimming360, DimmingVideo, giving matching indices.
    /// </summary>
    private void NormalizeAndSyncGraphicSettings()
    {
        // 1. De-duplicazione e Pulizia
        // Raggruppa per nome e tieni solo il primo per eliminare duplicati 'sporchi' nel salvataggio
        listOfCurrentGraphicSettingsFloatValue = listOfCurrentGraphicSettingsFloatValue
            .GroupBy(x => x.valueName.Replace(" ", "").Trim())
            .Select(g => g.First())
            .ToList();

        // 2. Rimozione Orfani (Dati salvati che non esistono più nel gioco)
        var validNames = new HashSet<string>(listOfFloatValuesSetByUser.Select(e => e.graphicsFloatValueToSave.valueName.Replace(" ", "")));

        // Saved values with no definition are removed here, so they are not written back on save.
        listOfCurrentGraphicSettingsFloatValue.RemoveAll(e => !validNames.Contains(e.valueName.Replace(" ", "")));

        // 3. Aggiunta dei Mancanti (impostazioni non ancora presenti nel salvataggio)
        foreach (var setByUser in listOfFloatValuesSetByUser)
        {
            var defaultValue = setByUser.graphicsFloatValueToSave;
            var valueNameToCheck = defaultValue.valueName.Replace(" ", "").Trim();

            if (!listOfCurrentGraphicSettingsFloatValue.Any(x => x.valueName.Replace(" ", "").Trim() == valueNameToCheck))
            {
                // A missing setting gets a new entry built from the definition's name and default
                // value, leaving the definition's own entry untouched.
                listOfCurrentGraphicSettingsFloatValue.Add(new SettingsFloatValue { valueName = defaultValue.valueName, value = defaultValue.value });
            }
        }

        // 4. Ordinamento
        listOfFloatValuesSetByUser = listOfFloatValuesSetByUser
            .OrderBy(e => e.graphicsFloatValueToSave.valueName.Replace(" ", ""))
            .ToList();

        // Sorting the saved list by the same key as the definitions keeps index i pointing at the
        // same setting in both.
        listOfCurrentGraphicSettingsFloatValue = listOfCurrentGraphicSettingsFloatValue
            .OrderBy(e => e.valueName.Replace(" ", ""))
            .ToList();
    }

    /// <summary>
    /// Builds one slider per definition and uses the saved entry at the same index for its current
    /// value.
    /// </summary>
    public void InitializeValueToSetByUser()
    {
        for (int i = 0; i < listOfFloatValuesSetByUser.Count; i++)
        {
            var graphicFloatValueToSetByUser = listOfFloatValuesSetByUser[i];
            Transform container = null; // Contenitore di default se nessun tipo corrisponde

            // For an unmapped type, GetContainer hands back the null passed in. Such an entry
            // keeps its loaded value unchecked and unraised, but it is still saved.
            container = GetContainer(graphicFloatValueToSetByUser, container);

            // An unmapped type gets no slider; the sliders after it in sorted order are still built.
            if (container == null)
                continue;

            // Creazione del GameObject nel contenitore appropriato
            SettingsValuesWithMinMax settingsValueWithMinMax =
                Instantiate(graphicValueWithMinMaxPrefab, container).GetComponent<SettingsValuesWithMinMax>();

            // The slider is registered only when the container itself carries a
            // SliderGroupInteractivityHandler, which receives the slider and the setting's event.
            TryRegisterSliderInGroup(graphicFloatValueToSetByUser, container, settingsValueWithMinMax);

            if (settingsValueWithMinMax.descriptionScrollRect.scrollSensitivity != settingsSO.scrollSensitivity)
            {
                settingsValueWithMinMax.descriptionScrollRect.scrollSensitivity = settingsSO.scrollSensitivity;
            }

            var graphicSettingsSavedFloatValue = listOfCurrentGraphicSettingsFloatValue[i];

            // The saved value is checked against the range, with the definition's default as
            // fallback, and is replaced before the slider reads it.
            graphicSettingsSavedFloatValue.value = GenericUtilities.GetValidOrDefault(

                graphicSettingsSavedFloatValue.value,
                graphicFloatValueToSetByUser.minValue,
                graphicFloatValueToSetByUser.maxValue,
                graphicFloatValueToSetByUser.graphicsFloatValueToSave.value);

            SliderInitParams initParams = CreateSliderInitParams(i, graphicFloatValueToSetByUser, graphicSettingsSavedFloatValue);

            settingsValueWithMinMax.InitializeContentValue(initParams);

            // Calling SetValue here raises each setting's event with its starting value as the
            // slider is built.
            SetValue(i, graphicSettingsSavedFloatValue.valueName, graphicSettingsSavedFloatValue.value);
        }
    }

    public SliderInitParams CreateSliderInitParams(int index, GraphicFloatValueToSetByUser graphicFloatValueToSetByUser, SettingsFloatValue graphicSettingsFloatValueSaved)
    {
        return new SliderInitParams
        {
            Settings = this,
            Index = index,
            Name = graphicSettingsFloatValueSaved.valueName,
            Min = graphicFloatValueToSetByUser.minValue,
            Max = graphicFloatValueToSetByUser.maxValue,
            Current = graphicSettingsFloatValueSaved.value,
            DefaultValue = graphicFloatValueToSetByUser.graphicsFloatValueToSave.value,
            Description = graphicFloatValueToSetByUser.description
        };
    }

    /// <summary>
    /// Looks for the handler with GetComponent on the container's own GameObject, not on its
    /// parents or children. Containers without one are left as they are.
    /// </summary>
    private static void TryRegisterSliderInGroup(
            GraphicFloatValueToSetByUser graphicFloatValueToSetByUser,
            Transform container,
            SettingsValuesWithMinMax settingsValueWithMinMax)
    {
        SliderGroupInteractivityHandler sliderGroupInteractivityHandler = container.GetComponent<SliderGroupInteractivityHandler>();

        if (sliderGroupInteractivityHandler != null)
        {
            sliderGroupInteractivityHandler.RegisterSlider(
                settingsValueWithMinMax.valueSlider,
                graphicFloatValueToSetByUser.eventToRaiseForSetNewValue);
        }
    }

    /// <summary>
    /// Maps each of the five graphic types to its container. Any other type gets back the container
    /// argument unchanged.
    /// </summary>
    private Transform GetContainer(GraphicFloatValueToSetByUser graphicFloatValueToSetByUser, Transform container)
    {
        switch (graphicFloatValueToSetByUser.typeOfGraphicSettings)
        {
            case TypeOfGraphicSettings.CanvasBackgroundDimming:
                container = canvasBackgroundCustomizationContainer;
                break;

            case TypeOfGraphicSettings.Dimming360:
                container = dimming360CustomizationContainer;
                break;

            case TypeOfGraphicSettings.DimmingImage:
                container = dimmingImageCustomizationContainer;
                break;

            case TypeOfGraphicSettings.DimmingVideo:
                container = dimmingVideoCustomizationContainer;
                break;
            case TypeOfGraphicSettings.DimmingFullScene:
                container = dimmingFullSceneCustomizationContainer;
                break;
            default:

                break;
        }

        return container;
    }

    /// <summary>
    /// Uses the slider's index to raise that definition's event and to update the saved entry at
    /// the same position, which the next save writes out.
    /// </summary>
    public void SetValue(int valueIndex, string valueName, float newValue)
    {
        listOfFloatValuesSetByUser[valueIndex].eventToRaiseForSetNewValue.Raise(newValue);

        var graphicSettingsFloatValueToSave = listOfCurrentGraphicSettingsFloatValue[valueIndex];

        if (!graphicSettingsFloatValueToSave.valueName.Equals(valueName))
        {
            graphicSettingsFloatValueToSave.valueName = valueName;
        }

        if (graphicSettingsFloatValueToSave.value != newValue)
        {
            graphicSettingsFloatValueToSave.value = newValue;
        }
    }

    public void SetValue(int valueIndex, string valueName, string newValue)
    {
    }

    /// <summary>
    /// The save task is not awaited, so the click returns at once and the result text appears when
    /// saving ends.
    /// </summary>
    public void OnSaveGraphicSettingsButtonClicked()
    {
        SaveGraphicSettingsAsync();
    }

    private async Task SaveGraphicSettingsAsync()
    {
        // The live list object itself is stored, so values changed later through SetValue are the
        // ones saved next time.
        SaverLoaderSettings.settings.graphicSettings.listOfCurrentGraphicsSettingsFloatValueSaved = listOfCurrentGraphicSettingsFloatValue;

        // The result counts as success only when it contains the configured success sentence, and
        // that choice sets the text color.
        string result = await SaverLoaderSettings.SaveSettings(false);

        // Configura il colore in base al contenuto del risultato
        UnityLogger.LogWithTimer
            (saveValueGraphicResultText,
            result,
            result.Contains(settingsSO.fixedSentenceForSuccessSaving) ? uIAppearanceDataSO.successLogTextColor : uIAppearanceDataSO.errorLogTextColor);
    }
}
