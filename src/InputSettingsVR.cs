using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;
using UnityEngine.XR.Interaction.Toolkit.Samples.StarterAssets;

/// <summary>
/// Builds one clickable block per entry in listOfVrPresets plus a vertical turn block, applies the
/// chosen preset to both controllers, and writes the choice to the shared settings file.
/// </summary>
public class InputSettingsVR : MonoBehaviour
{
    #region VR Presets

    [Header("VR Providers")]

    public DynamicMoveProvider dynamicMoveProvider;
    public CustomContinuousTurnProvider customContinuousTurnProvider;
    public CustomSnapTurnProvider customSnapTurnProvider;

    [Header("Settings Data SO")]

    [SerializeField]
    private SettingsSO settingsSO;

    [SerializeField]
    private UIAppearanceDataSO uIAppearanceDataSO;

    [SerializeField]
    private TMP_Text saveInputResultText;

    [SerializeField]
    private Button resetButton;

    [Header("VR Controllers")]

    [SerializeField]
    private ControllerInputActionManager rightControllerInputActionManager;

    [SerializeField]
    private ControllerInputActionManager leftControllerInputActionManager;

    [Header("VR Presets settings")]

    // Settings relativi ai controller VR (vengono poi richiamati dai preset corrispondenti)
    [SerializeField]
    private VrActionsAndInteractorsPerController vrActionsAndInteractorsRight;

    [SerializeField]
    private VrActionsAndInteractorsPerController vrActionsAndInteractorsLeft;

    // Lista dei preset creati in automatico e mostrati in scena
    [SerializeField]
    private List<VRPresets> listOfVrPresets;

    [Header("Preset Containers and Prefabs")]

    [SerializeField]
    private Transform vrPresetContainer;

    [SerializeField]
    private GameObject vrPresetPrefab;

    [SerializeField]
    private GameObject vrVerticalTurnSettingsPrefab;

    //Variabili INTERNE per save e load

    [HideInInspector]
    //indice dei preset: usato per save e per load (da 0 a listolfvrpresets count)
    public int currentPresetIndex;

    [HideInInspector]
    //indica il preset corrente: usato per save e per load
    public bool currentPresetInverted;

    [HideInInspector]
    //indica la scelta del turn vertical smooth: usata per save e load
    public bool isSmoothVerticalTurnEnabledByUser;

    [HideInInspector]
    //indica la scelta del turn vertical snap: usata per save e load
    public bool isSnapVerticalTurnEnabledByUser;

    //Reference variabili per comodità

    [HideInInspector]
    //blocco del preset corrente
    public VRPresetBlock currentVRPresetBlock;

    //Varibili interne per la gestione del preset (o bool) cambiato

    [HideInInspector]
    //indica se il toggle per il vertical turn è stato cambiato: usato per evitare di riapplicare lo stesso preset
    public bool isVerticalTurnStatusChanged = false;

    //riferimento al blocco per la rotazione verticale
    private VRVerticalTurnBlock vRVerticalTurnBlock;

    //Reference variabili per comodità

    private VRPresetBlock defaultVRPresetBlock;

    //Variabili INTERNE per rispondere se sono in caso default (vengono impostate nella start)

    private bool isSmoothVerticalTurnEnabledByDefault;
    private bool isSnapVerticalTurnEnabledByDefault;
    private bool defaultPresetInverted;

    #endregion

    private InputSettingsValueVR inputSettingsValueVR;

    private void Awake()
    {
        inputSettingsValueVR = GetComponent<InputSettingsValueVR>();
    }

    private async void Start()
    {
        // Captures the inspector values before loading replaces them, so they become the defaults
        // that Reset and the reset button compare against.
        isSmoothVerticalTurnEnabledByDefault = isSmoothVerticalTurnEnabledByUser;
        isSnapVerticalTurnEnabledByDefault = isSnapVerticalTurnEnabledByUser;
        defaultPresetInverted = currentPresetInverted;

        // Every later read goes through GetSettings, which throws until this load has finished.
        await SaverLoaderSettings.LoadSettings();

        if (vrPresetContainer == null)
        {
            MyDebug.LogWarning("Impossibile caricare i preset vr: vr preset container in " + gameObject.name
                + " non è stato assegnato in ispector.");
        }
        else if (listOfVrPresets.Count > 0)
        {
            //inizializzo i valori quando vengono passati dall'ispettore (o possono venire caricati)
            LoadVrInputSettingsPresets();

            GeneratePresets();
        }
        else
        {
            MyDebug.LogWarning("No presets available");
        }

        // Runs even when no presets were generated, so the value settings still load.
        inputSettingsValueVR.LoadVrInputSettingsValues();
        //NB: va sempre caricato DOPO i vrInputSettingsValues
        inputSettingsValueVR.InitializeValueToSetByUser();
    }

    private void LoadVrInputSettingsPresets()
    {
        SaverLoaderSettings.SettingsData loadedSettings = SaverLoaderSettings.GetSettings();

        currentPresetIndex = loadedSettings.inputSettings.vr.currentPresetIndex;
        // A saved index from a longer preset list would otherwise index past the end; with an
        // empty list this gives -1, but Start only calls here when Count is above zero.
        currentPresetIndex = Mathf.Clamp(currentPresetIndex, 0, listOfVrPresets.Count - 1);

        currentPresetInverted = loadedSettings.inputSettings.vr.currentPresetInverted;

        isSmoothVerticalTurnEnabledByUser = loadedSettings.inputSettings.vr.isSmoothVerticalTurnEnabled;

        isSnapVerticalTurnEnabledByUser = loadedSettings.inputSettings.vr.isSnapVerticalTurnEnabled;
    }

    /// <summary>
    /// The vertical turn block is instantiated first, so it sits above the presets in the
    /// container.
    /// </summary>
    private void GeneratePresets()
    {
        //BLOCCO PER IL VERTICAL TURN

        GameObject verticalTurnGenerated = Instantiate(vrVerticalTurnSettingsPrefab, vrPresetContainer);

        vRVerticalTurnBlock = verticalTurnGenerated.GetComponent<VRVerticalTurnBlock>();
        vRVerticalTurnBlock.inputSettingsVR = this;
        // Setting isOn here can fire the toggle's callback, but currentVRPresetBlock is still
        // null, so the block only copies the value and does not apply a preset.
        vRVerticalTurnBlock.toggleSmoothVerticalTurn.isOn = isSmoothVerticalTurnEnabledByUser;
        vRVerticalTurnBlock.toggleSnapVerticalTurn.isOn = isSnapVerticalTurnEnabledByUser;


        //BLOCCO PER I PRESET

        for (int i = 0; i < listOfVrPresets.Count; i++)
        {
            GameObject instancePreset = Instantiate(vrPresetPrefab, vrPresetContainer);
            VRPresetBlock presetComponent = instancePreset.GetComponent<VRPresetBlock>();

            presetComponent.inputSettingsVR = this;
            // The button label uses the list position, e.g. index 2 gives "Preset2"; the
            // description comes from the preset name.
            presetComponent.buttonVRPresetText.text = "Preset" + i.ToString();
            presetComponent.indexPreset = i;
            presetComponent.presetDescription = listOfVrPresets[i].namePreset;
            presetComponent.descriptionText.text = presetComponent.presetDescription;

            if (presetComponent.descriptionScrollrect.scrollSensitivity != settingsSO.scrollSensitivity)
            {
                presetComponent.descriptionScrollrect.scrollSensitivity = settingsSO.scrollSensitivity;
            }

            //prima controllo se è l'indice del preset caricato
            if (currentPresetIndex == i)
            {
                //imposto quindi il toggle del blocco
                presetComponent.toggleInverted.isOn = currentPresetInverted;

                //metodo interno per applicare il preset a metodo
                ChangePreset(presetComponent);
            }
            //se l'outline è abilitato lo disabilito
            else if (presetComponent.buttonOutline.enabled)
            {
                presetComponent.buttonOutline.enabled = false;
            }

            // The first block is always the default used by Reset, whatever index was loaded.
            if (defaultVRPresetBlock == null && i == 0)
            {
                defaultVRPresetBlock = presetComponent;
            }
        }

        UpdateResetButtonState();
    }

    /// <summary>
    /// Applies a preset block to the movement and turn providers and to both controllers, then
    /// marks it as current; called by preset blocks, vertical turn toggles, Start and Reset.
    /// </summary>
    public void ChangePreset(VRPresetBlock vRPresetBlock)
    {
        //verifica per evitare di richiamare due volte lo stesso preset
        //oppure per evitare che i bool dei rotationTurn cambino se impostato da toggle vertical turn

        //esco se:
        //1. blocco attualmente selezionato non è nullo
        //2. vRPresetBlock corrente è uguale a currentVRPresetBlock
        //3. se il bool inverted è uguale al currentPresetInverted
        //4. isVerticalTurnStatusChanged è false
        if (currentVRPresetBlock != null
            && currentVRPresetBlock == vRPresetBlock
            && currentPresetInverted == vRPresetBlock.isInverted
            && !isVerticalTurnStatusChanged)
        {
            // Skipped only when nothing would change; a vertical turn toggle sets
            // isVerticalTurnStatusChanged to force a reapply of the same block.
            return;
        }

        if (isVerticalTurnStatusChanged)
        {
            isVerticalTurnStatusChanged = false;
        }

        VRPresets vrPresets = listOfVrPresets[vRPresetBlock.indexPreset];

        if (dynamicMoveProvider.enableStrafe != vrPresets.enableStrifeMovement)
        {
            dynamicMoveProvider.enableStrafe = vrPresets.enableStrifeMovement;
        }

        //inizializzo le reference a vrPresetPerController come Right e come Left (quella giusta se viene applicato l'inverted)
        VRPresetPerController rightController = !vRPresetBlock.isInverted ? vrPresets.vrPresetRight : vrPresets.vrPreserLeft;
        // Inverted swaps the two hand configurations, so the left preset drives the right
        // controller and the reverse.
        VRPresetPerController leftController = !vRPresetBlock.isInverted ? vrPresets.vrPreserLeft : vrPresets.vrPresetRight;
        // The shown description swaps the words "Right" and "Left" so the text matches the swapped
        // hands.
        vRPresetBlock.descriptionText.text = !vRPresetBlock.isInverted ? vrPresets.namePreset : StringUtilities.SwapWords(vrPresets.namePreset, "Right", "Left");

        //SETUP PER I CONTINUOUS TURN

        //se è attiva nel right l'opzione selezionata nel vertical turn sarà il campo dellme enableVerticalTurnRight
        customContinuousTurnProvider.enableVerticalTurnRight =
            rightController.smoothVerticalTurnEnable && isSmoothVerticalTurnEnabledByUser;
        //se è attiva nel left l'opzione selezionata nel vertical turn sarà il campo dell'enableVerticalTurnLeft
        customContinuousTurnProvider.enableVerticalTurnLeft =
            leftController.smoothVerticalTurnEnable && isSmoothVerticalTurnEnabledByUser;

        //SETUP PER GLI SNAP TURN

        //se è attiva nel right l'opzione selezionata nel vertical turn sarà il campo dellme enableVerticalSnapTurn
        customSnapTurnProvider.enableVerticalSnapTurnRight =
            rightController.enableVerticalSnapTurn && isSnapVerticalTurnEnabledByUser;
        //se è attiva nel left l'opzione selezionata nel vertical turn sarà il campo dellme enableVerticalSnapTurn
        customSnapTurnProvider.enableVerticalSnapTurnLeft =
           leftController.enableVerticalSnapTurn && isSnapVerticalTurnEnabledByUser;

        //assegnazione e propagazione delle modifiche ai settings dei preset
        //right
        ChangePresetPerController(
            rightControllerInputActionManager,
            rightController,
            vrActionsAndInteractorsRight);

        //left
        ChangePresetPerController(
            leftControllerInputActionManager,
            leftController,
            vrActionsAndInteractorsLeft);

        // Only one outline is on at a time: the old one goes off before the new block is marked.
        if (currentVRPresetBlock != null)
        {
            currentVRPresetBlock.buttonOutline.enabled = false;
        }

        currentVRPresetBlock = vRPresetBlock;
        currentPresetIndex = vRPresetBlock.indexPreset;
        currentVRPresetBlock.buttonOutline.enabled = true;
        currentPresetInverted = vRPresetBlock.isInverted;
        // Called after the current fields are updated, since it compares them against the
        // defaults.
        UpdateResetButtonState();
    }

    /// <summary>
    /// Copies one hand's preset flags onto its controller manager and switches which teleport
    /// interactor and action it uses.
    /// </summary>
    private void ChangePresetPerController(
        ControllerInputActionManager controllerInputActionManager,
        VRPresetPerController newVrPresetPerController,
        VrActionsAndInteractorsPerController vrActionsAndInteractorsPerController)
    {
        //Applicazione dei settings preset abilitati

        //impostando i seguenti valori (settings), li imposto come valori true/false in base al boolean
        if (controllerInputActionManager.canTurnAndSmoothMoveBothEnabled != newVrPresetPerController.canTurnAndSmoothMoveBothEnabled)
        {
            controllerInputActionManager.canTurnAndSmoothMoveBothEnabled = newVrPresetPerController.canTurnAndSmoothMoveBothEnabled;
        }

        if (controllerInputActionManager.teleportEnabled != newVrPresetPerController.teleportEnabled)
        {
            controllerInputActionManager.teleportEnabled = newVrPresetPerController.teleportEnabled;
        }

        if (controllerInputActionManager.canSnapTurnIfSmoothTurnDisabled != newVrPresetPerController.canSnapTurnIfSmoothTurnDisable)
        {
            controllerInputActionManager.canSnapTurnIfSmoothTurnDisabled = newVrPresetPerController.canSnapTurnIfSmoothTurnDisable;
        }

        if (controllerInputActionManager.smoothMotionEnabled != newVrPresetPerController.smoothMoveEnable)
        {
            controllerInputActionManager.smoothMotionEnabled = newVrPresetPerController.smoothMoveEnable;
        }

        if (controllerInputActionManager.smoothTurnEnabled != newVrPresetPerController.smoothTurnEnable)
        {
            controllerInputActionManager.smoothTurnEnabled = newVrPresetPerController.smoothTurnEnable;
        }

        if (controllerInputActionManager.m_NearFarEnableTeleportDuringNearInteraction != newVrPresetPerController.nearFarTeleportEnable)
        {
            controllerInputActionManager.m_NearFarEnableTeleportDuringNearInteraction = newVrPresetPerController.nearFarTeleportEnable;
        }

        //SETUP DEI TELEPORT NELLE ACTION SCENE

        //Disabilito sempre entrambi i teleport interactor
        vrActionsAndInteractorsPerController.teleportInteractorButton.gameObject.SetActive(false);
        vrActionsAndInteractorsPerController.teleportInteractorStick.gameObject.SetActive(false);

        //se è selezionato il preset per il teleport
        if (newVrPresetPerController.teleportEnabled)
        {
            //setup del teleport button se il preset è impostato a quello
            if (newVrPresetPerController.isTeleportWithButton)
            {
                //confrontando i teleport interactor se sono gli stessi o no
                if (controllerInputActionManager.m_TeleportInteractor != vrActionsAndInteractorsPerController.teleportInteractorButton)
                {
                    //correggo
                    controllerInputActionManager.m_TeleportInteractor = vrActionsAndInteractorsPerController.teleportInteractorButton;
                }

                //confrontando i teleport action mode se sono gli stessi o no (teleportButton e teleportMode)
                if (controllerInputActionManager.m_TeleportMode != vrActionsAndInteractorsPerController.teleportButton)
                {
                    //correggo
                    controllerInputActionManager.m_TeleportMode.action.Disable();
                    controllerInputActionManager.m_TeleportMode = vrActionsAndInteractorsPerController.teleportButton;
                }
            }
            //altrimenti passo alla configurazione dei settings dei preset per il teleport array
            else
            {
                //confrontando i teleport interactor se sono gli stessi o no
                if (controllerInputActionManager.m_TeleportInteractor != vrActionsAndInteractorsPerController.teleportInteractorStick)
                {
                    //correggo
                    controllerInputActionManager.m_TeleportInteractor = vrActionsAndInteractorsPerController.teleportInteractorStick;
                }

                //confrontando i teleport action mode se sono gli stessi o no (teleportButton e teleportMode)
                if (controllerInputActionManager.m_TeleportMode != vrActionsAndInteractorsPerController.teleportMode)
                {
                    //correggo
                    controllerInputActionManager.m_TeleportMode.action.Disable();
                    controllerInputActionManager.m_TeleportMode = vrActionsAndInteractorsPerController.teleportMode;
                }
            }
        }

        //Refresh del ControllerInputActionManager (right o left) (forzo il refresh visivo)
        controllerInputActionManager.gameObject.SetActive(false);
        controllerInputActionManager.gameObject.SetActive(true);
    }


    /// <summary>
    /// The reset button is enabled only when the preset, the inversion and both vertical turn flags
    /// differ from their defaults.
    /// </summary>
    private void UpdateResetButtonState()
    {
        if (defaultVRPresetBlock == currentVRPresetBlock
            && isSmoothVerticalTurnEnabledByUser == isSmoothVerticalTurnEnabledByDefault
            && isSnapVerticalTurnEnabledByUser == isSnapVerticalTurnEnabledByDefault
            && currentPresetInverted == defaultPresetInverted)
        {
            if (resetButton.interactable)
            {
                resetButton.interactable = false;
            }
        }
        else
        {
            if (!resetButton.interactable)
            {
                resetButton.interactable = true;
            }
        }
    }

    /// <summary>
    /// Each step runs only if that value differs from its default; setting a toggle can fire its
    /// callback and apply the preset again.
    /// </summary>
    public void Reset()
    {
        if (isSmoothVerticalTurnEnabledByUser != isSmoothVerticalTurnEnabledByDefault)
        {
            isSmoothVerticalTurnEnabledByUser = isSmoothVerticalTurnEnabledByDefault;
            vRVerticalTurnBlock.toggleSmoothVerticalTurn.isOn = isSmoothVerticalTurnEnabledByUser;
        }

        if (isSnapVerticalTurnEnabledByUser != isSnapVerticalTurnEnabledByDefault)
        {
            isSnapVerticalTurnEnabledByUser = isSnapVerticalTurnEnabledByDefault;
            vRVerticalTurnBlock.toggleSnapVerticalTurn.isOn = isSnapVerticalTurnEnabledByUser;
        }

        if (currentPresetInverted != defaultPresetInverted)
        {
            currentVRPresetBlock.toggleInverted.isOn = defaultPresetInverted;
        }

        // Runs last, so the default block is applied with the restored vertical turn flags.
        if (currentVRPresetBlock != defaultVRPresetBlock && defaultVRPresetBlock != null)
        {
            ChangePreset(defaultVRPresetBlock);
        }
    }

    public void OnSaveInputSettingsPresetButtonClicked()
    {
        SaveInputSettingsPresetsAsync();
    }

    /// <summary>
    /// Writes the four preset values into the shared settings, saves the whole file, and shows the
    /// result text coloured by outcome.
    /// </summary>
    private async Task SaveInputSettingsPresetsAsync()
    {
        //VALORI DA SALVRE

        SaverLoaderSettings.GetSettings().inputSettings.vr.currentPresetIndex = currentPresetIndex;
        SaverLoaderSettings.GetSettings().inputSettings.vr.currentPresetInverted = currentPresetInverted;
        SaverLoaderSettings.GetSettings().inputSettings.vr.isSmoothVerticalTurnEnabled = isSmoothVerticalTurnEnabledByUser;
        SaverLoaderSettings.GetSettings().inputSettings.vr.isSnapVerticalTurnEnabled = isSnapVerticalTurnEnabledByUser;

        string resultIfSuccessORError = await SaverLoaderSettings.SaveSettings();

        // SaveSettings returns text rather than a flag, so success is detected by looking for the
        // fixed success sentence in it.
        bool successSavingSettings = resultIfSuccessORError.Contains(settingsSO.fixedSentenceForSuccessSaving);

        UnityLogger.LogWithTimer(saveInputResultText, resultIfSuccessORError, successSavingSettings
            ? uIAppearanceDataSO.successLogTextColor
            : uIAppearanceDataSO.errorLogTextColor);
    }
}
