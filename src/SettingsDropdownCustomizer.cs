/*
 * Drives one settings dropdown row. InitializeContentValue stores the target ISettingsValues, the
 * slot index and name, fills the dropdown and selects the current value without raising change
 * events. When the user picks an option, SetValue writes the option text back through
 * settings.SetValue and sets the reset button, which is enabled only while an option other than
 * the first is selected, since option 0 acts as the default. With a color list, option i maps to
 * colors[i]: ShowColorChosen tints the dropdown's own Image, and UpdateDropdownColors tints the
 * items of the open list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsDropdownCustomizer : MonoBehaviour
{
    [SerializeField]
    private TMP_Text valueNameText;

    [SerializeField]
    private TMP_Dropdown dropdown;

    [SerializeField]
    private Button resetButton;

    [HideInInspector]
    private int index = 0;

    [HideInInspector]
    private string valueName;

    [HideInInspector]
    private bool textInvisible;

    private List<Color> colors;

    private ISettingsValues settings;

    private string currentOption;

    private Image dropdownImage;

    public void InitializeContentValue(DropdownInitParams initParams)
    {
        // With no current value, the first option is used, so Options ["A","B"] with CurrentValue
        // "" starts on "A".
        if (string.IsNullOrEmpty(initParams.CurrentValue) && initParams.Options != null && initParams.Options.Count > 0)
        {
            initParams.CurrentValue = initParams.Options[0];
        }

        settings = initParams.Settings;
        index = initParams.Index;
        valueName = initParams.Name;
        valueNameText.text = initParams.Name;
        currentOption = initParams.CurrentValue;
        colors = initParams.ColorOptions;
        textInvisible = initParams.TextInvisible;

        // Option 0 is the default, so when it is already selected there is nothing to reset and
        // the button starts disabled.
        if (currentOption == initParams.Options[0] && resetButton.interactable)
        {
            resetButton.interactable = false;
        }

        SetupDropdownOptions(initParams.Options.ConvertAll(option => option.ToString()), currentOption);
    }

    private void SetupDropdownOptions(List<string> optionNames, string defaultValue)
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(optionNames);

        // SetValueWithoutNotify moves the selection without raising onValueChanged, so
        // initialization does not call SetValue and does not write back to settings.
        if (optionNames.Contains(defaultValue))
        {
            int index = optionNames.IndexOf(defaultValue);
            dropdown.SetValueWithoutNotify(index);
        }

        //nasconde tutto il testo all'interno dell'elemento in lista del dropdown e della label scritta nell'item
        if (textInvisible)
        {
            // Only alpha is zeroed, and the caption reuses the item text's RGB, so both texts
            // vanish while the colored backgrounds remain visible.
            Color color = dropdown.itemText.color;
            dropdown.itemText.color = new Color(color.r, color.g, color.b, 0);
            dropdown.captionText.color = new Color(color.r, color.g, color.b, 0);
        }

        ShowColorChosen();
    }

    public void UpdateDropdownColors()
    {
        if (colors == null || colors.Count == 0) return;

        // The item list exists only while the dropdown is open, under "Dropdown
        // List/Viewport/Content", so this must run after the list is shown; otherwise it logs a
        // warning and returns.
        Transform dropdownListTransform = dropdown.transform.Find("Dropdown List");

        if (dropdownListTransform == null)
        {
            MyDebug.LogWarning("Dropdown List non trovato!");
            return;
        }

        Transform viewport = dropdownListTransform.Find("Viewport");

        if (viewport == null)
        {
            MyDebug.LogWarning("Viewport non trovato!");
            return;
        }

        Transform content = viewport.Find("Content");

        if (content == null)
        {
            MyDebug.LogWarning("Content non trovato!");
            return;
        }

        //Filtro gli item attivi
        List<Transform> activeItems = new List<Transform>();

        // Inactive children such as the template item are skipped, so the i-th active item lines
        // up with option i and colors[i].
        for (int i = 0; i < content.childCount; i++)
        {
            Transform child = content.GetChild(i);

            if (child.gameObject.activeSelf)
            {
                activeItems.Add(child);
            }
        }

        //Colori solo sugli item attivi
        for (int i = 0; i < activeItems.Count; i++)
        {
            // GetComponentInChildren checks the item itself before its children and includes
            // inactive ones, so the first Image found takes the color.
            Image itemBackground = activeItems[i].GetComponentInChildren<Image>(true);

            if (itemBackground != null && i < colors.Count)
            {
                itemBackground.color = colors[i];
            }
            else
            {
                MyDebug.LogWarning($"Nessun Image trovato per item attivo {i}!");
            }
        }
    }

    #region My Methods For Start Setup

    //metodo richiamato dall'onvaluechange del dropdown (event trigger)
    public void SetValue()
    {
        if (settings != null)
        {
            // The option's label text, not its index, is what gets passed to the settings.
            currentOption = dropdown.options[dropdown.value].text;

            //chiamo il metodo, aggiorno primo valore
            settings.SetValue(index, valueName, currentOption);

            ShowColorChosen();

            // The reset button follows the selection: it is enabled for any index other than 0 and
            // disabled at index 0.
            if (dropdown.value != 0)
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
            MyDebug.LogError(name + " has vbookTextSettings ");
        }
    }

    public void ShowColorChosen()
    {
        if (colors == null || colors.Count == 0) return;

        if (dropdownImage == null)
        {
            dropdownImage = dropdown.GetComponent<Image>();
        }

        // dropdown.value indexes colors directly, so the color list must follow the same order as
        // the options.
        dropdownImage.color = colors[dropdown.value];
    }

    #endregion
    
    public void Reset()
    {
        // Already at the default, so there is nothing to do.
        if (dropdown.value == 0) return;

        // Setting value through the property, unlike SetValueWithoutNotify, raises onValueChanged,
        // which runs SetValue and stores the default in settings.
        dropdown.value = 0;
        resetButton.interactable = false;
    }
}
