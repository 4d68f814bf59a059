using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

/// <summary>
/// Rappresenta i dati associati a un valore condiviso dagli input `pc / mobile`.
/// Contiene il valore modificabile con i suoi limiti, descrizione e valore predefinito.
/// </summary>
[System.Serializable]
public class FloatValueToSetByUser
{
    /// <summary>
    /// Its valueName identifies the value in the saved list and its value is the default used when
    /// the saved one is missing or invalid.
    /// </summary>
    public SettingsFloatValue inputFloatValueToSave;
    public float minValue;
    public float maxValue;
    [TextArea] public string description;
    public GameEvent eventToRaiseForSetNewValue;
}


/// <summary>
/// Implementazione di ISettingsValues per gestire le impostazioni di input.
/// Gestisce in particolare la sensibilità del mouse e altri valori relativi all'input.
/// </summary>
public class InputSettingsValue : MonoBehaviour,ISettingsValues
{
    [Header("Settings Data SO")]
    [SerializeField] private SettingsSO settingsSO; // ScriptableObject contenente impostazioni generali
    [SerializeField] private UIAppearanceDataSO uIAppearanceDataSO;
    [SerializeField] private TMP_Text saveValueInputResultText; // Testo UI per mostrare risultato del salvataggio
    [SerializeField] private GameObject valueWithMinMaxPrefab; // Prefab per creare slider valori
    [SerializeField] private Transform valuesCustomizationContainer; // Contenitore per slider UI
    [SerializeField] private List<FloatValueToSetByUser> listOfFloatValuesSetByUserPC; // Lista dei valori modificabili dall'utente
    [SerializeField] private List<FloatValueToSetByUser> listOfFloatValuesSetByUserMobile;
    private List<FloatValueToSetByUser> listOfFloatValuesSetByUser;
    private List<SettingsFloatValue> listOfCurrentInputSettingsFloatValue;
    private bool isMobile;
    
    
    /// <summary>
    /// Carica i valori delle impostazioni di input.
    /// </summary>
    public void LoadInputSettingsValues(bool isMobile)
    {
        this.isMobile = isMobile;

        if (!isMobile)
        {
            // This assigns the saved list itself rather than a copy.
            listOfCurrentInputSettingsFloatValue = SaverLoaderSettings.settings.inputSettings.pc.
                listOfCurrentFloatValueAndNameSaved; // Carica i valori salvati
        }
        else
        {
            listOfCurrentInputSettingsFloatValue = SaverLoaderSettings.settings.inputSettings.mobile.
                listOfCurrentFloatValueAndNameSaved; // Carica i valori salvati
        }

        if (!isMobile)
        {
            listOfFloatValuesSetByUser = listOfFloatValuesSetByUserPC;
        }
        else
        {
            listOfFloatValuesSetByUser = listOfFloatValuesSetByUserMobile;
        }

        // Must run before InitializeValueToSetByUser, which pairs both lists by index.
        NormalizeAndSyncValueSettings(); // sincronizza le due liste
    }
    
    /// <summary>
    /// Se ci sono differenze tra listOfCurrentInputSettingsFloatValue e listOfFloatValuesSetByUser,
    /// allinea i dati per evitare errori nel caricamento degli slider UI.
    /// </summary>
    private void NormalizeAndSyncValueSettings()
    {
        // 1. Rimuove eventuali duplicati con lo stesso nome (senza spazi e con trim)
        listOfCurrentInputSettingsFloatValue = listOfCurrentInputSettingsFloatValue
            .GroupBy(x => x.valueName.Replace(" ", "").Trim())
            .Select(g => g.First())
            .ToList();

        // 2. Estrai i nomi validi dalla lista di riferimento
        var validNames = new HashSet<string>(
            listOfFloatValuesSetByUser.Select(e => e.inputFloatValueToSave.valueName.Replace(" ", ""))
        );

        // 3. Rimuove valori salvati che non esistono più nella lista di riferimento
        listOfCurrentInputSettingsFloatValue.RemoveAll(e => !validNames.Contains(e.valueName.Replace(" ", "")));

        // 4. Aggiunge i valori mancanti (quelli nuovi in questa release), usando il default della lista di riferimento
        for (int i = 0; i < listOfFloatValuesSetByUser.Count; i++)
        {
            var inputFloatValueToSave = listOfFloatValuesSetByUser[i].inputFloatValueToSave;
            string valueNameToCheck = inputFloatValueToSave.valueName.Replace(" ", "").Trim();

            bool alreadyExists = listOfCurrentInputSettingsFloatValue.Any(x => x.valueName.Replace(" ", "").Trim() == valueNameToCheck);

            if (!alreadyExists)
            {
                // Adds a copy of the reference value, so later slider edits leave the serialized
                // default as it is.
                listOfCurrentInputSettingsFloatValue.Add(new SettingsFloatValue { valueName = inputFloatValueToSave.valueName, value = inputFloatValueToSave.value });
            }
        }

        // 5. Riordina listOfFloatValuesSetByUser in base ai nomi 
        listOfFloatValuesSetByUser = listOfFloatValuesSetByUser
                .OrderBy(e => e.inputFloatValueToSave.valueName.Replace(" ", "")).ToList();
        
        //riorodino anche listOfCurrentInputSettingsFloatValue perche piu in la si fa il confronto 
        //e si effettua un setting del valore all indice della lista
        listOfCurrentInputSettingsFloatValue = listOfCurrentInputSettingsFloatValue
                .OrderBy(e => e.valueName.Replace(" ", "")).ToList();
    }
    


    /// <summary>
    /// Inizializza i valori personalizzabili dall'utente, istanziando slider e aggiornando i valori correnti.
    /// </summary>
    public void InitializeValueToSetByUser()
    {
        for (int i = 0; i < listOfFloatValuesSetByUser.Count; i++)
        {
            FloatValueToSetByUser floatValueToSetByUser = listOfFloatValuesSetByUser[i];
            SettingsValuesWithMinMax settingsValuesWithMinMax =
                Instantiate(valueWithMinMaxPrefab, valuesCustomizationContainer).GetComponent
                    <SettingsValuesWithMinMax>();  

            // Relies on both lists being sorted the same way by NormalizeAndSyncValueSettings, so
            // index i refers to the same value name in each.
            SettingsFloatValue inputSettingsFloatValueToSave = listOfCurrentInputSettingsFloatValue[i];
            //Se lo scroll sensitivity non corrisponde a quella che ho settato manualmente via codice l'assegno
            if (settingsValuesWithMinMax.descriptionScrollRect.scrollSensitivity != settingsSO.scrollSensitivity)
            {
                settingsValuesWithMinMax.descriptionScrollRect.scrollSensitivity = settingsSO.scrollSensitivity;
            }
            // Validazione Value
            inputSettingsFloatValueToSave.value = GenericUtilities.GetValidOrDefault(inputSettingsFloatValueToSave.value, floatValueToSetByUser.minValue,
                floatValueToSetByUser.maxValue, floatValueToSetByUser.inputFloatValueToSave.value);
             
            SliderInitParams sliderInitParams = CreateSliderInitParams(i, floatValueToSetByUser, 
                inputSettingsFloatValueToSave);
            settingsValuesWithMinMax.InitializeContentValue(sliderInitParams);
            
            // Raises the event once at startup so listeners receive the loaded value even before
            // any slider is moved.
            SetValue(i, inputSettingsFloatValueToSave.valueName, inputSettingsFloatValueToSave.value);
        }
    }

    /// <summary>
    /// Crea i parametri di inizializzazione dello slider per il valore indicato.
    /// </summary>
    private SliderInitParams CreateSliderInitParams(int index, FloatValueToSetByUser floatValueToSetByUser,
        SettingsFloatValue inputSettingsFloatValueSaved)
    {
        return new SliderInitParams
        {
            Settings = this,
            Index = index,
            Name = inputSettingsFloatValueSaved.valueName,
            Min = floatValueToSetByUser.minValue,
            Max = floatValueToSetByUser.maxValue,
            Current = inputSettingsFloatValueSaved.value,
            DefaultValue = floatValueToSetByUser.inputFloatValueToSave.value,
            Description = floatValueToSetByUser.description
        };
    }

    /// <summary>
    /// Imposta il nuovo valore della sensibilità del mouse e invia l'evento associato.
    /// </summary>
    /// <param name="newValue">Nuovo valore da applicare.</param>
    public void SetValue(int valueIndex, string valueName, float newValue)
    {
        // The event is raised on every call, even when the value has not changed.
        listOfFloatValuesSetByUser[valueIndex].eventToRaiseForSetNewValue.Raise(newValue);
        
        SettingsFloatValue inputFloatValueSaved = listOfCurrentInputSettingsFloatValue[valueIndex];
        if (!inputFloatValueSaved.valueName.Equals(valueName))
        {
            inputFloatValueSaved.valueName = valueName;    
        }

        if (inputFloatValueSaved.value != newValue)
        {
            inputFloatValueSaved.value = newValue;    
        }
    }

    /// <summary>
    /// Text values are not used by input settings; the body is left empty.
    /// </summary>
    public void SetValue(int valueIndex, string valueName, string newValue)
    {
    }
    /// <summary>
    /// Salva le impostazioni quando viene premuto il pulsante salva dal canvas dell'UI dell'Input.
    /// </summary>
    public void OnSaveInputSettingsValuesButtonClicked()
    {
        // The task is not awaited; completion is only reported through the result text.
        SaveInputValuesSettingsAsync();
    }

    /// <summary>
    /// Salva in modo asincrono le impostazioni di input e mostra il risultato con un tempo di permanenza desiderato nel testo UI.
    /// </summary>
    /// <returns></returns>
    private async Task SaveInputValuesSettingsAsync()
    {
        if (!isMobile)
        {
            // Stores the list reference, so later slider changes also modify the in-memory
            // settings until the next save.
            SaverLoaderSettings.settings.inputSettings.pc.listOfCurrentFloatValueAndNameSaved
                = listOfCurrentInputSettingsFloatValue;
        }
        else
        {
            SaverLoaderSettings.settings.inputSettings.mobile.listOfCurrentFloatValueAndNameSaved =
                listOfCurrentInputSettingsFloatValue;
        }

        string saveResult = await SaverLoaderSettings.SaveSettings(false);

        UnityLogger.LogWithTimer(saveValueInputResultText, saveResult,
            saveResult.Contains(settingsSO.fixedSentenceForSuccessSaving) ? uIAppearanceDataSO.successLogTextColor : uIAppearanceDataSO.errorLogTextColor);
    }
}
