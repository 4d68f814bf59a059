using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Priralio.LocalPlayerMovement;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Gestisce la configurazione dell'input e la generazione dei preset per il controllo del player.
/// Si occupa di:
/// - Caricare e salvare le impostazioni di input dai file di configurazione
/// - Generare i bottoni per selezionare i preset di input
/// - Applicare i preset selezionati modificando i controlli del player
/// - Gestire il reset dei preset
/// </summary>
public class InputSettings : MonoBehaviour
{
    [SerializeField] private SettingsSO settingsSO;
    [SerializeField] private FileManagersDataSO fileManagersDataSO;
    [SerializeField] private UIAppearanceDataSO uIAppearanceDataSO;
    [SerializeField] private TMP_Text saveInputResultText;
    [SerializeField] private Button resetButton;
    public PlayerInputManagerSO playerInputManagerSO;
    public InputActionAsset inputActions; // Asset contenente le azioni di input
    public GameObject pcMobilePresetPrefab; // Prefab per la creazione dei bottoni di preset
    public Transform presetsContainer; // Contenitore dove verranno istanziati i bottoni
    public VerticalLayoutGroup
        inputSettingsLayoutGroup; //Gestione layout dei vari componenti per ottenere auto-scroll e centering

    /// <summary>
    /// positionsVirtualInput0 se si è su mobile e corrisponde al primo preset e il suo opposto (0 è il joystick di move, 
    /// 1 è il joystick di look).
    /// positionsVirtualInput1 corrisponde al secondo preset e il suo opposto.
    /// </summary>
    public List<Transform> positionsVirtualInput0;

    public List<Transform> positionsVirtualInput1;
    public Transform uI_Virtual_Joystick_Move;
    public Transform uI_Virtual_Joystick_Look;

    //Private
    private bool isMobile;
    private int currentPresetIndex; // Indice del preset di input attualmente selezionato
    private ButtonPreset currentButtonPreset; // Riferimento al bottone del preset attualmente attivo
    private InputSettingsValue inputSettingsValue; // Gestisce i valori delle impostazioni di input
    public int numberOfbuttonsIfIsMobile = 2; // Numero di bottoni se la piattaforma è mobile (Right/Left-Handed)
    private ButtonPreset defaultButtonPreset; // Preset predefinito al quale si effettua il reset
    #region MonoB
    /// <summary>
    /// Recupera il componente che gestisce i valori delle impostazioni di input.
    /// </summary>
    private void Awake()
    {
        inputSettingsValue = GetComponent<InputSettingsValue>();
    }

    /// <summary>
    ///#Localizzazione# Gestisce il caricamento delle informazioni degli huds `pc/mobile` in `SaverLoaderSettings.settings` 
    ///dai file a seconda della lingua selezionata.
    ///Si occupa di generare i bottoni per la selezione dei preset e di applicare le impostazioni salvate all'avvio.
    /// La nomina dei preset non è localizzabile in quanto ricade sotto le funzionalità degli input
    /// </summary>
    private async void Start()
    {
        // Se siamo su mobile, utilizziamo un numero fisso di bottoni (Right-Handed e Left-Handed)
        
        if(fileManagersDataSO.currentPlatform == AppPlatform.isMobile)
        {
            isMobile = true;
        }
        
        // Settings must finish loading before the preset index and slider values are read below,
        // since both read SaverLoaderSettings' in-memory settings.
        await SaverLoaderSettings.LoadSettings();
        
        // Without a container no preset buttons are built, so defaultButtonPreset and
        // currentButtonPreset stay null and the reset button state is never updated here.
        if (presetsContainer == null)
        {
            MyDebug.LogWarning("Impossibile caricare i preset pc e mobile: preset container in " +
                                this.gameObject.name + " non è stato assegnato in ispector.");
        }
        else if (!isMobile && playerInputManagerSO.movementMaps.Count > 0 ||
                 isMobile && numberOfbuttonsIfIsMobile > 0)
        {
            // Se ci sono preset disponibili, carica le impostazioni di input e genera i bottoni
            LoadPCMobileInputSettings();
            GenerateButtons();
        }
        else
        {
            MyDebug.LogWarning("no presets available.");
        }

        // Carica i valori delle impostazioni di input specifici (sensibilità, ecc.)
        inputSettingsValue.LoadInputSettingsValues(isMobile);

        // Inizializza i valori modificabili dall'utente nelle UI
        inputSettingsValue.InitializeValueToSetByUser();
    }
    /// <summary>
    /// Recupera l'indice del preset attualmente selezionato dalle impostazioni salvate.
    /// </summary> 
    void LoadPCMobileInputSettings()
    {
        var settings = SaverLoaderSettings.GetSettings();
        
        currentPresetIndex =    !isMobile ? settings.inputSettings.pc.currentPresetIndex :
                                settings.inputSettings.mobile.currentPresetIndex;
        
        // Clamps a saved index that no longer fits the preset count, e.g. a saved 3 with two
        // movement maps becomes 1. With zero presets the upper bound is -1, but this path only
        // runs when at least one preset exists.
        currentPresetIndex = Mathf.Clamp(currentPresetIndex, 0, 
            (!isMobile? playerInputManagerSO.movementMaps.Count : numberOfbuttonsIfIsMobile)  - 1);
    }

    /// <summary>
    /// Genera i bottoni UI per ogni preset di input disponibile
    /// </summary>
    void GenerateButtons()
    {
        // Determina il numero di preset da generare in base alla piattaforma
        int count = (!isMobile) ? playerInputManagerSO.movementMaps.Count : numberOfbuttonsIfIsMobile; 
        // On PC, rotationMaps is indexed with the same i as movementMaps, so it must hold at least
        // as many entries.
        for (int i = 0; i < count; i++)
        {
            // Istanzia il prefab del bottone e ottiene il componente ButtonPreset
            var buttonPreset = Instantiate(pcMobilePresetPrefab, presetsContainer).GetComponent<ButtonPreset>();
            if (buttonPreset != null)
            {
                string namePreset = string.Empty;
                if (!isMobile)
                {
                    namePreset = "Preset" + i.ToString();
                }
                else
                {
                    // Any mobile index other than 0 is labelled Left-Handed, so raising
                    // numberOfbuttonsIfIsMobile above 2 repeats that label.
                    if (i == 0)
                    {
                        namePreset = "Right-Handed";
                    }
                    else
                    {
                        namePreset = "Left-Handed";
                    }
                }

                buttonPreset.SetPresetIndex(i, this, namePreset);

                // Se è il preset attualmente selezionato, lo applica
                if (currentPresetIndex == i)
                {
                    // ApplyPreset runs before defaultButtonPreset is assigned further down, so its
                    // reset-button update compares against null; GenerateButtons calls
                    // UpdateResetButtonState again at the end to correct that.
                    ApplyPreset(buttonPreset);
                }

                // Mostra le descrizioni delle azioni associate
                if (!isMobile)
                {
                    List<string> namesToShowActionAndBinding = new List<string>();
                    namesToShowActionAndBinding.Add(playerInputManagerSO.movementMaps[i]);
                    namesToShowActionAndBinding.Add(playerInputManagerSO.rotationMaps[i]);

                    // Aggiunge le informazioni sulle azioni nella description del bottone di preset
                    ShowActionBindings(buttonPreset, namesToShowActionAndBinding);

                    // Assumes the description scroll view in the prefab carries a ScrollRect; the
                    // sensitivity is copied from settingsSO so every generated preset scrolls the
                    // same way.
                    ScrollRect s = buttonPreset.descriptionScrollViewGO.GetComponent<ScrollRect>();
                    if (s.scrollSensitivity != settingsSO.scrollSensitivity)
                    {
                        s.scrollSensitivity = settingsSO.scrollSensitivity;
                    }
                }
                else
                {
                    buttonPreset.descriptionScrollViewGO.SetActive(false);
                }

                //Setto il default button preset
                if (defaultButtonPreset == null && i == 0)
                {
                    // The first generated button, index 0, is the target of Reset and the
                    // reference for the reset button's interactable state.
                    defaultButtonPreset = buttonPreset;
                }
            }
        }
        
        UpdateResetButtonState();
    }

    /// <summary>
    /// Applica il preset selezionato cambiando le mappe di input attive
    /// </summary>
    /// <param name="buttonPreset">Il bottone corrispondente al preset da applicare</param>
    public void ApplyPreset(ButtonPreset buttonPreset)
    {
        // Clicking the already selected preset changes nothing, including the outline and the
        // reset button state.
        if (currentButtonPreset != null &&  currentButtonPreset == buttonPreset)
        {
            return; //Nothing to do, it is the current selected preset
        }

        if (!isMobile) //PC
        {
            // Determina se usare Right-Handed (0) o Left-Handed (1)
            bool isRightHanded = buttonPreset.presetIndex == 1;

            // Cambia le mappe di input attive per Locomotion e Rotation
            playerInputManagerSO.TogglePlayerLocomotionActions(isRightHanded);
            playerInputManagerSO.TogglePlayerRotationActions(isRightHanded);
        }
        else //MOBILE
        {
            if (buttonPreset.presetIndex == 0)
            {
                // Each positions list needs two entries: element 0 for the move joystick and
                // element 1 for the look joystick.
                uI_Virtual_Joystick_Move.transform.position = positionsVirtualInput0[0].position;
                uI_Virtual_Joystick_Look.transform.position = positionsVirtualInput0[1].position;
            }
            else
            {
                uI_Virtual_Joystick_Move.transform.position = positionsVirtualInput1[0].position;
                uI_Virtual_Joystick_Look.transform.position = positionsVirtualInput1[1].position;
            }
        }

        //La sotto parte è comune sia a pc e che a mobile
        //Aggiornare sempre se è presente un preset currente
        if (currentButtonPreset != null)
        {
            //Disabilita l'outline del bottone precedente
            currentButtonPreset.outline.enabled = false;
        }
        
        //Il current viene ora attivato con il nuovo buttonPreset passato tramite parametro
        currentButtonPreset = buttonPreset;
        currentButtonPreset.outline.enabled = true;

        // Aggiorna l'indice salvato del preset corrente
        currentPresetIndex = buttonPreset.presetIndex;

        //Metto il bottone di Reset in modalità interactable o non interactable
        //se clicco sul preset di default il reset non serve a nulla
        UpdateResetButtonState();
    }
    /// <summary>
    /// Reset is disabled while the default preset is active. The property is written only when its
    /// value actually changes.
    /// </summary>
    private void UpdateResetButtonState()
    {
        if (defaultButtonPreset == currentButtonPreset)
        {
            if (resetButton.interactable == true)
            {
                resetButton.interactable = false;
            }
        }
        else
        {
            if (resetButton.interactable == false)
            {
                resetButton.interactable = true;
            }
        }
    }
    #endregion
    
    /// <summary>
    /// Recupera e formatta le informazioni sui binding delle azioni selezionate.
    /// </summary>
    /// <param name="presetScript">Script del preset</param>
    /// <param name="selectedMapNames">Lista dei nomi delle action maps</param>
    private void ShowActionBindings(ButtonPreset presetScript, List<string> selectedMapNames)
    {
        StringBuilder bindingsText = new StringBuilder();
        // The set is for membership tests only; the output order follows inputActions.actionMaps,
        // not the order of the given names.
        HashSet<string> selectedMaps = new HashSet<string>(selectedMapNames); // Per ricerca veloce

        foreach (var map in inputActions.actionMaps) // Itera su tutte le action maps
        {
            if (selectedMaps.Contains(map.name)) // Se la action map è tra quelle selezionate
            {
                bindingsText.AppendLine($"<b>{map.name}</b>:\n");

                // Itera su tutte le azioni della mappa corrente
                foreach (var action in map.actions)
                {
                    bindingsText.AppendLine($"<b>{action.name}</b>:");

                    // Categorie di binding
                    List<string> keyboardBindings = new List<string>();
                    List<string> gamepadBindings = new List<string>();
                    List<string> mouseBindings = new List<string>();
                    List<string> otherBindings = new List<string>();

                    // Itera sui binding della azione corrente
                    foreach (var binding in action.bindings)
                    {
                        // OmitDevice drops the device name, so the device category below is taken
                        // from the raw effectivePath and not from this text.
                        string readable = InputControlPath.ToHumanReadableString(
                            binding.effectivePath,
                            InputControlPath.HumanReadableStringOptions.OmitDevice);

                        // Categorizza il binding per tipo di dispositivo
                        if (binding.effectivePath.Contains("Keyboard"))
                        {
                            // Bindings that produce the same readable text are listed once per
                            // category.
                            if (!keyboardBindings.Contains(readable))
                                keyboardBindings.Add(readable);
                        }
                        else if (binding.effectivePath.Contains("Gamepad"))
                        {
                            if (!gamepadBindings.Contains(readable))
                                gamepadBindings.Add(readable);
                        }
                        else if (binding.effectivePath.Contains("Mouse"))
                        {
                            if (!mouseBindings.Contains(readable))
                                mouseBindings.Add(readable);
                        }
                        else
                        {
                            if (!otherBindings.Contains(readable))
                                otherBindings.Add(readable);
                        }
                    }

                    // Aggiunge le sezioni solo se ci sono binding
                    if (keyboardBindings.Count > 0)
                        bindingsText.AppendLine($"<color=yellow>Keyboard:</color> {string.Join(", ", keyboardBindings)}");

                    if (gamepadBindings.Count > 0)
                        bindingsText.AppendLine($"<color=green>Gamepad:</color> {string.Join(", ", gamepadBindings)}");

                    if (mouseBindings.Count > 0)
                        bindingsText.AppendLine($"<color=blue>Mouse:</color> {string.Join(", ", mouseBindings)}");

                    if (otherBindings.Count > 0)
                        bindingsText.AppendLine($"<color=purple>Other:</color> {string.Join(", ", otherBindings)}");

                    bindingsText.AppendLine(); // Spaziatura tra azioni
                }
            }
        }
        
        // Mostra il testo nel bottone del preset corrente
        presetScript.descriptionText.text += bindingsText.ToString();
    }

    /// <summary>
    /// Riporta il preset attivo al preset predefinito (di default).
    /// </summary>
    public void Reset()
    {
        // Does nothing if no buttons were generated and no default exists.
        if (currentButtonPreset == defaultButtonPreset || defaultButtonPreset == null)
        {
            return; // Non fa nulla se il preset corrente è già quello predefinito
        }

        // Applica il preset predefinito
        ApplyPreset(defaultButtonPreset);
    }


    /// <summary>
    /// Salva le impostazioni di input in modo asincrono quando viene premuto il pulsante Salva.
    /// </summary>
    public void OnSaveInputSettingsButtonClicked()
    {
        // The task is not awaited; its result is only shown through the log text at the end of
        // SaveInputSettingsAsync.
        SaveInputSettingsAsync();
    }

    private async Task SaveInputSettingsAsync()
    {
        // Salva il preset di input selezionato
        if (!isMobile)
        {
            // Only the index is written here; SaveSettings persists the whole settings object,
            // including any slider values already placed there.
            SaverLoaderSettings.GetSettings().inputSettings.pc.currentPresetIndex = currentPresetIndex;
        }
        else
        {
            SaverLoaderSettings.GetSettings().inputSettings.mobile.currentPresetIndex = currentPresetIndex;
        }

        string saveResult = await SaverLoaderSettings.SaveSettings(false);

        // The text color shows success only when the returned message contains the configured
        // success sentence.
        UnityLogger.LogWithTimer(saveInputResultText, saveResult,
            saveResult.Contains(settingsSO.fixedSentenceForSuccessSaving) ? uIAppearanceDataSO.successLogTextColor : uIAppearanceDataSO.errorLogTextColor);
    }
}
