using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

/// <summary>
/// Rappresenta i dati associati a un valore condiviso dagli input VR.
/// Contiene il valore modificabile con i suoi limiti, descrizione e valore predefinito.
/// </summary>
[System.Serializable]
public class VrFloatValueToSetByUser
{
    public SettingsFloatValue inputFloatValueToSave;
    public float minValue;
    public float maxValue;
    [TextArea] public string description;
    public GameEvent eventToRaiseForSetNewValue;
}


/// <summary>
/// Implementazione di ISettingsValues per gestire le impostazioni di input in VR.
/// Gestisce i valori personalizzabili degli input per i controllers.
/// </summary>
public class InputSettingsValueVR : MonoBehaviour, ISettingsValues
{
    [Header("Settings Data SO")]
    [SerializeField] private SettingsSO settingsSO; // ScriptableObject contenente impostazioni generali
    [SerializeField] private UIAppearanceDataSO uIAppearanceDataSO;
    [SerializeField] private TMP_Text saveValueInputResultText; // Testo UI per mostrare risultato del salvataggio
    [SerializeField] private GameObject vrValueWithMinMaxPrefab; // Prefab per creare slider valori
    [SerializeField] private Transform valuesCustomizationContainer; // Contenitore per slider UI
    [SerializeField] private List<VrFloatValueToSetByUser> listOfFloatValuesSetByUser; // Lista dei valori personalizzabili dall'utente

    private List<SettingsFloatValue> listOfCurrentInputSettingsFloatValue;
    #region VR
    /// <summary>
    /// Carica le impostazioni per il vr.
    /// </summary>
    public void LoadVrInputSettingsValues()
    {
        // No mobile or PC split here; VR always reads and writes the vr section. This keeps the
        // same reference as the saved list.
        listOfCurrentInputSettingsFloatValue = SaverLoaderSettings.settings.inputSettings.vr.
            listOfCurrentFloatValueAndNameSaved; // Carica i valori salvati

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
                // Adds a copy of the reference value, so later edits leave the serialized default
                // as it is.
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
            VrFloatValueToSetByUser vrFloatValue = listOfFloatValuesSetByUser[i];
            
            // Istanzia il prefab dello slider e inizializza i parametri
            SettingsValuesWithMinMax settingsValuesWithMinMax =
                Instantiate(vrValueWithMinMaxPrefab, valuesCustomizationContainer).GetComponent
                    <SettingsValuesWithMinMax>();

            // Index pairing depends on the matching sort in NormalizeAndSyncValueSettings.
            SettingsFloatValue inputSettingsFloatValueToSave = listOfCurrentInputSettingsFloatValue[i];
            if (settingsValuesWithMinMax.descriptionScrollRect.scrollSensitivity != settingsSO.scrollSensitivity)
            {
                settingsValuesWithMinMax.descriptionScrollRect.scrollSensitivity = settingsSO.scrollSensitivity;
            }

            // Validazione Value
            inputSettingsFloatValueToSave.value = GenericUtilities.GetValidOrDefault(inputSettingsFloatValueToSave.value, vrFloatValue.minValue,
                vrFloatValue.maxValue, vrFloatValue.inputFloatValueToSave.value);
            
            SliderInitParams sliderInitParams = CreateVrSliderInitParams(i, vrFloatValue,
                inputSettingsFloatValueToSave);
            settingsValuesWithMinMax.InitializeContentValue(sliderInitParams);
            // Raises the value event once at load so listeners get the initial value.
            SetValue(i, inputSettingsFloatValueToSave.valueName, inputSettingsFloatValueToSave.value);
        }
    }
    /// <summary>
    /// Crea i parametri di inizializzazione dello slider VR per il valore indicato.
    /// </summary>
    private SliderInitParams CreateVrSliderInitParams(int index, VrFloatValueToSetByUser vrFloatValue,
        SettingsFloatValue inputSettingsFloatValueSaved)
    {
        return new SliderInitParams
        {
            Settings = this,
            Index = index,
            Name = inputSettingsFloatValueSaved.valueName,
            Min = vrFloatValue.minValue,
            Max = vrFloatValue.maxValue,
            Current = inputSettingsFloatValueSaved.value,
            DefaultValue = vrFloatValue.inputFloatValueToSave.value,
            Description = vrFloatValue.description
        };
    }
    /// <summary>
    /// Imposta il nuovo valore sulla sezione a seconda dlle dipendenze per il vr e invia l'evento associato.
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
    /// Text values are not used for VR input; the body is left empty.
    /// </summary>
    public void SetValue(int valueIndex, string valueName, string newValue)
    {
    }
    
    /// <summary>
    /// Salva le impostazioni vr quando viene premuto il pulsante salva dal canvas dell'UI dell'Input.
    /// </summary>
    public void OnSaveInputSettingsValuesButtonClicked()
    {
        SaveInputValuesSettingsAsync();
    }

    /// <summary>
    /// Salva in modo asincrono le impostazioni di input e mostra il risultato con un tempo di permanenza desiderato nel testo UI.
    /// </summary>
    /// <returns></returns>
    private async Task SaveInputValuesSettingsAsync()
    {
        // Writes the live list reference into the vr section before saving.
        SaverLoaderSettings.settings.inputSettings.vr.listOfCurrentFloatValueAndNameSaved
            = listOfCurrentInputSettingsFloatValue;

        string saveResult = await SaverLoaderSettings.SaveSettings(false);

        UnityLogger.LogWithTimer(saveValueInputResultText, saveResult,
            saveResult.Contains(settingsSO.fixedSentenceForSuccessSaving) ? uIAppearanceDataSO.successLogTextColor : uIAppearanceDataSO.errorLogTextColor);
    }

    #endregion
}
