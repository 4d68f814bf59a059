using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

[Serializable]
public class SettingsFloatValue
{
    public string valueName;
    public float value;
}

//NOTE: CLASSI PER TUTTI I SETTINGS

[Serializable]
public class SettingsStringValue
{
    public string valueName;
    public string value;
}

/// <summary>
/// Keeps one static SettingsData for the whole app and reads or writes it as JSON at a per-platform
/// path.
/// </summary>
public class SaverLoaderSettings : MonoBehaviour
{
    [Serializable]
    public class SettingsData
    {
        //Graphics
        public GraphicSettings graphicSettings = new GraphicSettings();

        //Input
        public InputSettings inputSettings = new InputSettings();

        //Audio
        public AudioSettings audioSettings = new AudioSettings();

        //Vbook Text Settings
        public VbookTextSettings vbookTextSettings = new VbookTextSettings();
    }

    //NOTE: CLASSI PER I GRAPHIC

    [Serializable]
    public class GraphicSettings
    {
        public List<SettingsFloatValue> listOfCurrentGraphicsSettingsFloatValueSaved = new List<SettingsFloatValue>();
    }

    //NOTE: CLASSI PER I TEXT

    [Serializable]
    public class VbookTextSettings
    {
        //i valori dei textsettings e quelli per il preview dell'editor
        public List<SettingsStringValue> listOfCurrentVbookTextSettingValueSaved = new List<SettingsStringValue>();
        public CanvasBackGroundToSetByUser canvasBackGroundCurrentValuesSettingsSaved = new CanvasBackGroundToSetByUser();
    }
    //NOTE: CLASSI PER I SETTINGS AUDIO E VR E MOBILE E PC

    [Serializable]
    public class AudioSettings
    {
        public VRAudioSettings vr = new VRAudioSettings();
        public PCAudioSettings pc = new PCAudioSettings();
        public MobileAudioSettings mobile = new MobileAudioSettings();
    }

    //NOTE: CLASSI PER I SETTINGS INPUT E VR E MOBILE E PC

    [Serializable]
    public class InputSettings
    {
        public VRInputSettings vr = new VRInputSettings();
        public PCInputSettings pc = new PCInputSettings();
        public MobileInputSettings mobile = new MobileInputSettings();
    }




    [Serializable]
    public class VRInputSettings
    {
        //Presets
        public int currentPresetIndex;                   //per valutazione se sono in caso default
        public bool currentPresetInverted;               //per valutazione se sono in caso default
        public bool isSmoothVerticalTurnEnabled;         //per valutazione se sono in caso default
        public bool isSnapVerticalTurnEnabled;           //per valutazione se sono in caso default

        public List<SettingsFloatValue> listOfCurrentFloatValueAndNameSaved = new List<SettingsFloatValue>();
    }

    [Serializable]
    public class PCInputSettings
    {
        public List<SettingsFloatValue> listOfCurrentFloatValueAndNameSaved = new List<SettingsFloatValue>();

        public int currentPresetIndex;
    }

    [Serializable]
    public class MobileInputSettings
    {
        public List<SettingsFloatValue> listOfCurrentFloatValueAndNameSaved = new List<SettingsFloatValue>();

        public List<AudioSettingsFloatValue> listOfCurrentAudioFloatValueSaved = new List<AudioSettingsFloatValue>();

        public int currentPresetIndex;
    }

    [Serializable]
    public class VRAudioSettings
    {
        public List<AudioSettingsFloatValue> listOfCurrentAudioSettingsFloatValueSaved = new List<AudioSettingsFloatValue>();
    }

    [Serializable]
    public class PCAudioSettings
    {
        public List<AudioSettingsFloatValue> listOfCurrentAudioSettingsFloatValueSaved = new List<AudioSettingsFloatValue>();
    }

    [Serializable]
    public class MobileAudioSettings
    {
        public List<AudioSettingsFloatValue> listOfCurrentAudioSettingsFloatValueSaved = new List<AudioSettingsFloatValue>();
    }


    /// <summary>
    /// Holds the last Awake instance; SaveSettings reads its settingsSO, so one instance must have
    /// woken before any save.
    /// </summary>
    private static SaverLoaderSettings me;//guarda unica istanza dello script !!!

    /// <summary>
    /// Static, so a second instance's Awake keeps the path already set.
    /// </summary>
    public static string filePath = string.Empty;

    public static SettingsData settings = new SettingsData();//statica poichè la utilizzo in altri script

    [SerializeField]
    FileManagersDataSO fileManagersDataSO;

    [SerializeField]
    SettingsSO settingsSO;

    /// <summary>
    /// After the first successful load, later calls do nothing, so the file is read only once per
    /// session.
    /// </summary>
    private static bool settingsLoaded = false;

    //evita che il reset del file venga ritentato all'infinito
    private static bool isResettingSettingsFile = false;

    void Awake()
    {
        me = this;
        if (string.IsNullOrEmpty(filePath))
        {
            if (fileManagersDataSO.currentPlatform == AppPlatform.isPC)
            {
                filePath = Path.Combine(Application.persistentDataPath, settingsSO.settingsFileNamePC);
            }
            else if (fileManagersDataSO.currentPlatform == AppPlatform.isVr)
            {
                filePath = Path.Combine(Application.persistentDataPath, settingsSO.settingsFileNameVr);
            }
            else if (fileManagersDataSO.currentPlatform == AppPlatform.isMobile)
            {
                filePath = Path.Combine(Application.persistentDataPath, settingsSO.settingsFileNameMobile);
            }
            else
            {
                MyDebug.LogWarning("Cannot save or load the settings file in: " + name + " script.");
            }
        }
    }

    public static async Task LoadSettings()
    {
        //controllo se è già caricato, nel caso non carico nulla
        if (settingsLoaded == true)
        {
            return;
        }

        // A missing file is first written from the in-memory defaults, so the read that follows
        // has something to read.
        if (!File.Exists(filePath))
        {
            await SaveSettings();
        }

        try
        {
            string jsonText = await File.ReadAllTextAsync(filePath);

            //leggo, carico i settings dalla lettura del json
            var readSettings = JsonUtility.FromJson<SettingsData>(jsonText);

            //setto l'istanza SettingsData da statica a readSettings (se readSettings è null, uso new)
            settings = readSettings ?? new SettingsData();

            settingsLoaded = true;
        }
        catch (Exception ex)
        {
            MyDebug.LogWarning("impossibile caricare i settings da disco: " + ex + ". Il file verrà resettato.");

            // If recovery is already in progress, the failure is only logged and settingsLoaded
            // stays false, so GetSettings will still throw.
            if (!isResettingSettingsFile)
            {
                isResettingSettingsFile = true;
                try
                {
                    await SaveSettings(true);
                }
                finally
                {
                    isResettingSettingsFile = false;
                }
            }
        }
    }

    public static async Task<string> SaveSettings(bool reLoad = false)
    {
        try
        {
            //salvo come string formattata in JSON (metodo)
            var json = JsonUtility.ToJson(settings, true);
            //scrivo il file in lettura e scrittura
            await File.WriteAllTextAsync(filePath, json);

            // reLoad is used only on the recovery path, to read back what was just written.
            if (reLoad)
            {
                await LoadSettings();
            }

            return me.settingsSO.fixedSentenceForSuccessSaving;
        }
        catch (Exception ex)
        {
            MyDebug.LogWarning("impossibile salvare i settings su disco: " + ex + ". Il file verrà cancellato e ricreato.");

            if (!isResettingSettingsFile)
            {
                isResettingSettingsFile = true;
                try
                {
                    if (File.Exists(filePath))
                    {
                        // Deletes a file that may be broken before writing it again from memory.
                        File.Delete(filePath);
                    }

                    await SaveSettings(true);
                }
                finally
                {
                    isResettingSettingsFile = false;
                }
            }

            // Callers detect failure by the success sentence being absent, so this text must never
            // contain it.
            return me.settingsSO.fixedSentenceForErrorSaving + ex.Message;
        }
    }

    /// <summary>
    /// Throws until LoadSettings has succeeded, so early readers fail loudly instead of seeing
    /// defaults.
    /// </summary>
    public static SettingsData GetSettings()
    {
        if (!settingsLoaded)
        {
            throw new InvalidOperationException("Settings have not been loaded yet. Please load them first.");
        }

        return settings;
    }
}
