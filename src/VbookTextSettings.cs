using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Loads the saved reader text settings, builds a menu row for each option allowed on this
/// platform, and writes the user's changes back to the save.
/// </summary>
public class VbookTextSettings : MonoBehaviour, ISettingsValues
{
    public UnityEvent externalMethodsToCallOnStart;

    [Header("Settings Data SO")]

    [SerializeField] SettingsSO settingsSO;        // qui ci sono variabili per salvataggio e caricamento save settings
    public UIAppearanceDataSO uIAppearanceDataSO;  //qui ci sono variabili relative alla UI (colori, font...)
    public FileManagersDataSO fileManagersDataSO;  //qui ci sono tutte le variabili relativi ai file es. path ...

    [SerializeField] TMP_Text saveVbookTextResultText;

    [SerializeField] private List<VbookTextValueToSetByUser> listOfVbookTextValuesSetByUserShared;
    private List<VbookTextValueToSetByUser> listOfVbookTextValuesSetByUser;

    private List<SettingsStringValue> listOfCurrentVbookTextSettingsValue;
    private CanvasBackGroundToSetByUser canvasBackGroundCurrentValues;
    List<Color> listOfCurrentDropDownColors;

    /// <summary>
    /// Order matters: settings must load before values are read from them, and the canvas
    /// background is applied before the menu is built.
    /// </summary>
    async void Start()
    {
        if (externalMethodsToCallOnStart != null && externalMethodsToCallOnStart.GetPersistentEventCount() > 0)
            externalMethodsToCallOnStart.Invoke();

        await SaverLoaderSettings.LoadSettings();  //qui richiama la funzione del wrapper per caricare i settaggi del vbook
        LoadSettingsValues(); //qui carica nei nostri valori attuali quelli appena caricati
        CanvasBackgroundHandler.InitializeBySettingsSaved(canvasBackGroundCurrentValues); //chiama la funzione nel CanvasBackgroundHandler passandogli le variabili attuali relative al background,
                                                                                          //     anche se non riguarda il menu delle impostazioni va letto alla apertura del menu in caso il libro
                                                                                          //     sia già attivo in una location che abbia un canvas background

        InitializeValueToSetByUser();
    }

    public void LoadSettingsValues() //carica i settaggi in locale
    {
        // imposta le variabili attuali relative al background del libro con quelle caricate all'apertura dell'applicazione che andiamo a salvare al click del bottone save
        canvasBackGroundCurrentValues = SaverLoaderSettings.settings.vbookTextSettings.canvasBackGroundCurrentValuesSettingsSaved;

        listOfCurrentVbookTextSettingsValue = SaverLoaderSettings.settings.vbookTextSettings.listOfCurrentVbookTextSettingValueSaved;

        AppPlatform currentPlatform = fileManagersDataSO.currentPlatform;

        // Keeps only the entries marked for the current platform. A platform value other than the
        // three listed keeps nothing.
        listOfVbookTextValuesSetByUser = listOfVbookTextValuesSetByUserShared
        .Where(vbookTextValue =>
            ((currentPlatform == AppPlatform.isPC && vbookTextValue.isForPc) ||
            (currentPlatform == AppPlatform.isMobile && vbookTextValue.isForMobile) ||
            (currentPlatform == AppPlatform.isVr && vbookTextValue.isForVr))
        )
        .ToList();

        NormalizeAndSyncSettings(); //questa serve a pulire i settaggi dei vbooktext da utilizzare nel menu, quindi controlla quelli che sono stati effettivamente salvati come listOfCurrentVbookTextSettingsValue
                                    // e quelli che invece possono essere settati da qui in base alla piattaforma, ovvero tutti quelli che sono stati messi in listOfVbookTextValuesSetByUser con il mark della piattaforma corrente
    }

    /// <summary>
    /// Makes the saved values and the platform entries line up one to one. Rows are matched by list
    /// index, not by name, so both lists must end up with the same names in the same order.
    /// </summary>
    private void NormalizeAndSyncSettings()
    {
        // Normalizza i nomi in listOfCurrentVbookTextSettingsValue (per confronto)
        // Pulisce duplicati e spazi per il confronto
        listOfCurrentVbookTextSettingsValue = listOfCurrentVbookTextSettingsValue
            .GroupBy(x => x.valueName.Replace(" ", "").Trim())
            .Select(g => g.First()) // prendiamo solo una copia per ciascun nome normalizzato
            .ToList();

        HashSet<string> validNames = new HashSet<string>(
            listOfVbookTextValuesSetByUser.Select(e => e.vbookTextValueToSave.valueName.Replace(" ", ""))
        );

        // Drops saved values for options this platform does not offer.
        listOfCurrentVbookTextSettingsValue.RemoveAll(e => !validNames.Contains(e.valueName.Replace(" ", "")));

        for (int i = 0; i < listOfVbookTextValuesSetByUser.Count; i++)
        {
            var newValue = listOfVbookTextValuesSetByUser[i].vbookTextValueToSave;
            string valueNameToCheck = newValue.valueName.Replace(" ", "").Trim();

            bool alreadyExists = listOfCurrentVbookTextSettingsValue
                .Any(x => x.valueName.Replace(" ", "").Trim() == valueNameToCheck);

            // An option with no saved value gets its configured default entry.
            if (!alreadyExists)
            {
                listOfCurrentVbookTextSettingsValue.Add(newValue);
            }
        }

        // Riordina per nome (senza spazi) entrambe le liste
        listOfVbookTextValuesSetByUser = listOfVbookTextValuesSetByUser
            .OrderBy(e => e.vbookTextValueToSave.valueName.Replace(" ", ""))
            .ToList();

        listOfCurrentVbookTextSettingsValue = listOfCurrentVbookTextSettingsValue
            .OrderBy(e => e.valueName.Replace(" ", ""))
            .ToList();
    }

    /// <summary>
    /// Builds one UI row per option. An entry with no container, or a dropdown with no options, stops
    /// the loop, and the remaining options get no row.
    /// </summary>
    public void InitializeValueToSetByUser() //inizializza i container relativi ai valori settabili del vbooktext con i prefab di UI specifici alla tipologia di valore, creando di fatto il menu per la gestione opzioni via setting
    {

        for (int i = 0; i < listOfVbookTextValuesSetByUser.Count; i++)
        {
            VbookTextValueToSetByUser vbookTextValueToSetByUser = listOfVbookTextValuesSetByUser[i];
            Transform container = vbookTextValueToSetByUser.container;

            if (container == null)
            {
                return;
            }

            // Prepara dropdownOptions se l'opzione è un dropdown con colori
            vbookTextValueToSetByUser.dropdownOptions = GetDropDownOptions(vbookTextValueToSetByUser.typeOfDropDownVbookTextSettings, vbookTextValueToSetByUser.dropdownOptions, vbookTextValueToSetByUser.dropDownColors);

            if (vbookTextValueToSetByUser.typeOfUiElementVbookTextSettings == TypeOfUiElementVbookTextSettings.DropDown &&
                (vbookTextValueToSetByUser.dropdownOptions == null || vbookTextValueToSetByUser.dropdownOptions.Count == 0))
            {
                return;
            }

            GameObject go = Instantiate(vbookTextValueToSetByUser.prefab, container);
            SettingsStringValue vbookTextSettingsValueSaved = listOfCurrentVbookTextSettingsValue[i];

            switch (vbookTextValueToSetByUser.typeOfUiElementVbookTextSettings)
            {
                case TypeOfUiElementVbookTextSettings.DropDown:
                    {
                        SettingsDropdownCustomizer settingsDropdownCustomizer =  go.GetComponent<SettingsDropdownCustomizer>();

                        DropdownInitParams param = CreateDropdownInitParams(i, vbookTextValueToSetByUser, vbookTextSettingsValueSaved);

                        settingsDropdownCustomizer.InitializeContentValue(param);
                        // Applies the saved value right away, so its event fires as the menu is
                        // built.
                        SetValue(i, vbookTextSettingsValueSaved.valueName, vbookTextSettingsValueSaved.value);
                        break;
                    }

                case TypeOfUiElementVbookTextSettings.FloatminMax:
                    {

                        SettingsValuesWithMinMax settingsValuesWithMinMax = go.GetComponent<SettingsValuesWithMinMax>();

                        SliderInitParams param = CreateFloatMinMaxInitParams(i, vbookTextValueToSetByUser, vbookTextSettingsValueSaved);

                        settingsValuesWithMinMax.InitializeContentValue(param);
                        // Applies the checked slider value rather than the saved text, so the
                        // stored text is rewritten to match.
                        SetValue(i, vbookTextSettingsValueSaved.valueName, param.Current);

                        break;
                    }
            }
        }
    }

    private DropdownInitParams CreateDropdownInitParams(int index, VbookTextValueToSetByUser vbookTextValueToSetByUser, SettingsStringValue vbookTextSettingsValueSaved)
    {
        return new DropdownInitParams
        {
            Settings = this,
            Index = index,
            Name = vbookTextSettingsValueSaved.valueName,
            Options = vbookTextValueToSetByUser.dropdownOptions,
            CurrentValue = vbookTextSettingsValueSaved.value,
            DropDownType = vbookTextValueToSetByUser.typeOfDropDownVbookTextSettings,
            ColorOptions = listOfCurrentDropDownColors,
            TextInvisible = vbookTextValueToSetByUser.dropdownTextsInvisible
        };
    }

    /// <summary>
    /// A saved or default value that does not parse falls back to minValue. The configured default
    /// is passed to GetValidOrDefault with min and max and is also what reset returns to.
    /// </summary>
    private SliderInitParams CreateFloatMinMaxInitParams(int index, VbookTextValueToSetByUser vbookTextValueToSetByUser, SettingsStringValue vbookTextSettingsValueSaved)
    {
        float min = vbookTextValueToSetByUser.minValue;
        float max = vbookTextValueToSetByUser.maxValue;
        float current = StringUtilities.FromStringToFloat(vbookTextSettingsValueSaved.value, min);

        float valueConfig = StringUtilities.FromStringToFloat(vbookTextValueToSetByUser.vbookTextValueToSave.value, min);

        current = GenericUtilities.GetValidOrDefault(current, min, max, valueConfig);

        string description = vbookTextValueToSetByUser.description;

        return new SliderInitParams
        {
            Settings = this,
            Index = index,
            Name = vbookTextSettingsValueSaved.valueName,
            Min = min,
            Max = max,
            Current = current,
            Description = description,
            DefaultValue = valueConfig
        };
    }

    /// <summary>
    /// An authored, non-empty option list is returned as it is, and the shared colour list is left
    /// unchanged. For FontColor, the colours in the appearance data are used when no colours are
    /// authored.
    /// </summary>
    private List<string> GetDropDownOptions(TypeOfDropDownVbookTextSettings typeOfDropDownVbookTextSettings, List<string> dropdownOptions, List<Color> dropdownColors)
    {

        if (dropdownOptions.Count > 0)
        {
            return dropdownOptions;
        }

        switch (typeOfDropDownVbookTextSettings)
        {
            case TypeOfDropDownVbookTextSettings.FontType:
                {
                    dropdownOptions = uIAppearanceDataSO.vbookTextFontsName;
                    listOfCurrentDropDownColors = dropdownColors;
                    break;
                }
            case TypeOfDropDownVbookTextSettings.FontColor:
                {
                    dropdownOptions = uIAppearanceDataSO.vbookTextColorsHash;

                    if (dropdownColors.Count == 0)
                    {
                        listOfCurrentDropDownColors = uIAppearanceDataSO.vbookTextColors;
                    }
                    else
                    {
                        listOfCurrentDropDownColors = dropdownColors;
                    }
                    break;
                }
        }

        // For any other dropdown type with an empty list, the same empty list comes back and, for a
        // dropdown row, menu building stops.
        return dropdownOptions;
    }

    /// <summary>
    /// Raises the option's event first and then stores the value to be saved. valueIndex indexes
    /// both sorted lists.
    /// </summary>
    public void SetValue(int valueIndex, string valueName, string newValue) //utilizzata per settare il valore di stringa
    {
        listOfVbookTextValuesSetByUser[valueIndex].eventToRaiseForSetNewValue.Raise(newValue);//lancia l'evento associato al valore, ogni evento é collegato ad una funzione che fa una cosa nello specifico

        SetNewValueToSave(valueIndex, valueName, newValue); //salva il valore qui in questo script del nome e del valore

    }

    public void SetValue(int valueIndex, string valueName, float newValue) //utilizzata per settare il valore di floats
    {
        listOfVbookTextValuesSetByUser[valueIndex].eventToRaiseForSetNewValue.Raise(newValue);//lancia l'evento associato al valore, ogni evento é collegato ad una funzione che fa una cosa nello specifico
        // The float is stored with ToString, so the saved text follows the current culture's
        // decimal separator.
        SetNewValueToSave(valueIndex, valueName, newValue.ToString());//salva il valore qui in questo script del nome e del valore

    }

    /// <summary>
    /// Changes the entry in place. The name is overwritten too, so a wrong index would rename
    /// another option.
    /// </summary>
    private void SetNewValueToSave(int valueIndex, string valueName, string newValue)
    {
        SettingsStringValue stringValue = listOfCurrentVbookTextSettingsValue[valueIndex];

        if (!stringValue.valueName.Equals(valueName))
        {
            stringValue.valueName = valueName;
        }

        if (stringValue.value != newValue)
        {
            stringValue.value = newValue;
        }
    }

    public void OnSaveVbookTextSettingsButtonClicked() //salva i settaggi tramite il wrapper statico SaverLoaderSettings
    {
        // The task is not awaited, so the click returns at once and the result text shows up
        // later.
        SaveVbookTextSettingsAsync();

    }

    private async Task SaveVbookTextSettingsAsync()
    {
        // The background values are read from the handler at save time, not taken from what was
        // loaded.
        SaverLoaderSettings.settings.vbookTextSettings.listOfCurrentVbookTextSettingValueSaved = listOfCurrentVbookTextSettingsValue;

        canvasBackGroundCurrentValues = CanvasBackgroundHandler.CurrentButtonDataToSave();
        SaverLoaderSettings.settings.vbookTextSettings.canvasBackGroundCurrentValuesSettingsSaved = canvasBackGroundCurrentValues;

        string text = await SaverLoaderSettings.SaveSettings(false);

        Color color = text.Contains(settingsSO.fixedSentenceForSuccessSaving) ? uIAppearanceDataSO.successLogTextColor : uIAppearanceDataSO.errorLogTextColor;

        UnityLogger.LogWithTimer(saveVbookTextResultText, text, color);
    }
}
