/*
 * Loads the saved audio levels for the running platform and matches them against the
 * designer-defined list of adjustable values. It then builds one slider per definition, in a
 * container picked by its audio type. Start waits for the settings file, picks the VR, PC or
 * mobile saved list and definition list, and appends the shared definitions. It then normalizes
 * both lists so that the same index names the same setting in each. Sliders report changes through
 * SetValue by that index, and the save button writes the list back into the platform's slot and
 * colors the result text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

/// <summary>
/// One saved audio setting. Entries are matched to definitions by valueName with spaces removed, so
/// "Music Volume" and "MusicVolume" count as the same setting.
/// </summary>
[System.Serializable]
public class AudioSettingsFloatValue
{
    public string valueName;
    public float value;
    public TypeOfAudioSettings typeOfAudioSettings;
}

/// <summary>
/// A value the user can adjust: its default entry, the slider range, the text shown with it, and
/// the event raised with each new value.
/// </summary>
[System.Serializable]
public class AudioFloatValueToSetByUser
{
    public AudioSettingsFloatValue audioFloatValueToSave;
    public float minValue;
    public float maxValue;
    [TextArea] public string description;
    public GameEvent eventToRaiseForSetNewValue;
}

public class AudioSettings : MonoBehaviour, ISettingsValues
{
    [Header("Settings Data SO")]
    [SerializeField] SettingsSO settingsSO;

    [SerializeField] UIAppearanceDataSO uIAppearanceDataSO;

    [SerializeField] FileManagersDataSO fileManagersDataSO;
    [SerializeField] TMP_Text saveValueAudioResultText;
    [SerializeField] GameObject audioValueWithMinMaxPrefab;
    [SerializeField] Transform audiobookAudioCustomizationContainer;
    [SerializeField] Transform musicValuesCustomizationContainer;
    [SerializeField] Transform videoAudioCustomizationContainer;

    [SerializeField] List<AudioFloatValueToSetByUser> listOfAudioFloatValuesSetByUserShared;
    [SerializeField] List<AudioFloatValueToSetByUser> listOfAudioFloatValuesSetByUserPC;
    [SerializeField] List<AudioFloatValueToSetByUser> listOfAudioFloatValuesSetByUserMobile;
    [SerializeField] List<AudioFloatValueToSetByUser> listOfAudioFloatValuesSetByUserVR;

    /// <summary>
    /// Active definitions and saved values. After NormalizeAndSyncAudioSettings, both are sorted by
    /// the same key, so index i in one matches index i in the other, which SetValue and
    /// InitializeValueToSetByUser rely on.
    /// </summary>
    List<AudioFloatValueToSetByUser> listOfFloatValuesSetByUser;
    List<AudioSettingsFloatValue> listOfCurrentAudioSettingsFloatValue;
    /// <summary>
    /// Picks the PC or mobile slot on platforms other than VR, both on load and on save.
    /// LoadAudioSettingsValues overwrites it with its argument.
    /// </summary>
    bool isMobile = false;
    private async void Start()
    {
        if (fileManagersDataSO.currentPlatform == AppPlatform.isMobile)
            isMobile = true;

        // Settings must be loaded before LoadAudioSettingsValues reads
        // SaverLoaderSettings.settings, and the lists it prepares must exist before the sliders
        // are built.
        await SaverLoaderSettings.LoadSettings();

        LoadAudioSettingsValues(isMobile);

        InitializeValueToSetByUser();
    }
    public void LoadAudioSettingsValues(bool isMobile)
    {
        this.isMobile = isMobile;

        // VR is checked first from the platform data, so the isMobile argument only matters on
        // other platforms.
        if (fileManagersDataSO.currentPlatform == AppPlatform.isVr)
        {
            // VR platform
            listOfCurrentAudioSettingsFloatValue = SaverLoaderSettings.settings.audioSettings.vr.listOfCurrentAudioSettingsFloatValueSaved;
            listOfFloatValuesSetByUser = listOfAudioFloatValuesSetByUserVR;
        }
        else
        {
            if (!isMobile)
            {
                // PC platform
                listOfCurrentAudioSettingsFloatValue = SaverLoaderSettings.settings.audioSettings.pc.listOfCurrentAudioSettingsFloatValueSaved;
                listOfFloatValuesSetByUser = listOfAudioFloatValuesSetByUserPC;
            }
            else
            {
                // Mobile platform
                listOfCurrentAudioSettingsFloatValue = SaverLoaderSettings.settings.audioSettings.mobile.listOfCurrentAudioSettingsFloatValueSaved;
                listOfFloatValuesSetByUser = listOfAudioFloatValuesSetByUserMobile;
            }
        }

        // Shared definitions are appended after the platform ones, so the active list holds the
        // platform's values plus the common ones.
        listOfFloatValuesSetByUser.AddRange(listOfAudioFloatValuesSetByUserShared);

        NormalizeAndSyncAudioSettings();
    }
    /// <summary>
    /// Leaves the saved list with one entry per definition, in the same order as the definitions.
    /// Example: definitions "Voice" and "Music Volume", saved "MusicVolume", "MusicVolume" and
    /// "Old". The second MusicVolume is dropped, Old is removed, Voice is added with its default,
    /// and both lists sort to MusicVolume, Voice.
    /// </summary>
    private void NormalizeAndSyncAudioSettings()
    {
        // Fase 1: De-duplicazione e Pulizia
        // Raggruppa i valori per nome per eliminare eventuali duplicati già presenti
        // e prendi solo il primo

        listOfCurrentAudioSettingsFloatValue = listOfCurrentAudioSettingsFloatValue
            .GroupBy(x => x.valueName.Replace(" ", "").Trim())
            .Select(g => g.First())
            .ToList();

        // Fase 2: Orfani
        var validNames = new HashSet<string>(listOfFloatValuesSetByUser.Select(e => e.audioFloatValueToSave.valueName.Replace(" ", "")));

        // Saved entries with no matching definition are removed, so they are neither shown nor
        // written back on save.
        listOfCurrentAudioSettingsFloatValue.RemoveAll(e => !validNames.Contains(e.valueName.Replace(" ", "")));

        // Fase 3: Aggiungi Mancanti
        foreach (var setByUser in listOfFloatValuesSetByUser)
        {
            var defaultValue = setByUser.audioFloatValueToSave;
            var valueNameToCheck = defaultValue.valueName.Replace(" ", "").Trim();

            if (!listOfCurrentAudioSettingsFloatValue.Any(x => x.valueName.Replace(" ", "").Trim() == valueNameToCheck))
            {
                // A missing setting is filled with a copy of the definition's default, so editing
                // it leaves the default as it is.
                listOfCurrentAudioSettingsFloatValue.Add(new AudioSettingsFloatValue { valueName = defaultValue.valueName, value = defaultValue.value, typeOfAudioSettings = defaultValue.typeOfAudioSettings });
            }
        }

        // Fase 4: Ordinamento
        // La priorità alfabetica è recessiva. Essendo ordinamento stabile, i duplicati (che restano vicini) verranno ordinati correttamente senza schizzare via lontano.
        listOfFloatValuesSetByUser = listOfFloatValuesSetByUser
            .OrderBy(e => e.audioFloatValueToSave.valueName.Replace(" ", ""))
            .ToList();

        // The definitions were sorted by the same space-free key just above, and sorting both
        // keeps their indices paired.
        listOfCurrentAudioSettingsFloatValue = listOfCurrentAudioSettingsFloatValue
            .OrderBy(e => e.valueName.Replace(" ", ""))
            .ToList();
    }

    public void InitializeValueToSetByUser()
    {
        for (int i = 0; i < listOfFloatValuesSetByUser.Count; i++)
        {
            var audioFloatValueToSetByUser = listOfFloatValuesSetByUser[i];
            // A type outside the three cases leaves container null, so the prefab is instantiated
            // without a parent.
            Transform container = null; // Contenitore di default se nessun tipo corrisponde

            switch (audioFloatValueToSetByUser.audioFloatValueToSave.typeOfAudioSettings)
            {
                case TypeOfAudioSettings.AudioBook:
                    container = audiobookAudioCustomizationContainer;
                    break;

                case TypeOfAudioSettings.Music:
                    container = musicValuesCustomizationContainer;
                    break;

                case TypeOfAudioSettings.Video:
                    container = videoAudioCustomizationContainer;
                    break;

                default:

                    break;
            }

            // Creazione del GameObject nel contenitore appropriato
            SettingsValuesWithMinMax settingsValueWithMinMax =
                Instantiate(audioValueWithMinMaxPrefab, container).GetComponent<SettingsValuesWithMinMax>();

            var audioSettingsSavedFloatValue = listOfCurrentAudioSettingsFloatValue[i];

            if (settingsValueWithMinMax.descriptionScrollRect.scrollSensitivity != settingsSO.scrollSensitivity)
            {
                settingsValueWithMinMax.descriptionScrollRect.scrollSensitivity = settingsSO.scrollSensitivity;
            }

            // The saved value is checked against the definition's range, with its default as
            // fallback. The result replaces the saved value before the slider reads it, so slider
            // and saved list start from the same number.
            audioSettingsSavedFloatValue.value = GenericUtilities.GetValidOrDefault(

                audioSettingsSavedFloatValue.value,
                audioFloatValueToSetByUser.minValue,
                audioFloatValueToSetByUser.maxValue,
                audioFloatValueToSetByUser.audioFloatValueToSave.value);

            SliderInitParams initParams = CreateAudioSliderInitParams(i, audioFloatValueToSetByUser, audioSettingsSavedFloatValue);

            settingsValueWithMinMax.InitializeContentValue(initParams);

            // Calling SetValue while building raises each definition's event with the starting
            // value, so listeners receive it before the user moves any slider.
            SetValue(i, audioSettingsSavedFloatValue.valueName, audioSettingsSavedFloatValue.value);
        }
    }

    SliderInitParams CreateAudioSliderInitParams(int index, AudioFloatValueToSetByUser audioFloatValueToSetByUser, AudioSettingsFloatValue audioSettingsFloatValueSaved)
    {
        return new SliderInitParams
        {
            Settings = this,
            Index = index,
            Name = audioSettingsFloatValueSaved.valueName,
            Min = audioFloatValueToSetByUser.minValue,
            Max = audioFloatValueToSetByUser.maxValue,
            Current = audioSettingsFloatValueSaved.value,
            DefaultValue = audioFloatValueToSetByUser.audioFloatValueToSave.value,
            Description = audioFloatValueToSetByUser.description
        };
    }

    /// <summary>
    /// Receives the index from the slider's init parameters. It raises that definition's event and
    /// writes the name and value into the saved entry at the same index, which the next save
    /// persists.
    /// </summary>
    public void SetValue(int valueIndex, string valueName, float newValue)
    {
        listOfFloatValuesSetByUser[valueIndex].eventToRaiseForSetNewValue.Raise(newValue);

        var audioSettingsFloatValueToSave = listOfCurrentAudioSettingsFloatValue[valueIndex];

        if (!audioSettingsFloatValueToSave.valueName.Equals(valueName))
        {
            audioSettingsFloatValueToSave.valueName = valueName;
        }

        if (audioSettingsFloatValueToSave.value != newValue)
        {
            audioSettingsFloatValueToSave.value = newValue;
        }

    }

    public void SetValue(int valueIndex, string valueName, string newValue)
    {
    }

    /// <summary>
    /// The save task is not awaited, so the handler returns at once and the result text updates
    /// when saving finishes.
    /// </summary>
    public void OnSaveAudioSettingsButtonClicked()
    {
        SaveAudioSettingsAsync();
    }

    private async Task SaveAudioSettingsAsync()
    {
        if (fileManagersDataSO.currentPlatform == AppPlatform.isVr)
        {
            // The live list object itself is stored in the settings, so later SetValue changes
            // land in the list that gets saved.
            SaverLoaderSettings.settings.audioSettings.vr.listOfCurrentAudioSettingsFloatValueSaved = listOfCurrentAudioSettingsFloatValue;
        }
        else
        {
            if (!isMobile)
                SaverLoaderSettings.settings.audioSettings.pc.listOfCurrentAudioSettingsFloatValueSaved = listOfCurrentAudioSettingsFloatValue;
            else
                SaverLoaderSettings.settings.audioSettings.mobile.listOfCurrentAudioSettingsFloatValueSaved = listOfCurrentAudioSettingsFloatValue;
        }

        // The text color shows success only when the returned string contains the configured
        // success sentence; any other text is colored as an error.
        string result = await SaverLoaderSettings.SaveSettings(false);


        // Configura il colore in base al contenuto del risultato
        UnityLogger.LogWithTimer
            (saveValueAudioResultText,
            result,
            result.Contains(settingsSO.fixedSentenceForSuccessSaving) ? uIAppearanceDataSO.successLogTextColor : uIAppearanceDataSO.errorLogTextColor);
    }
}
