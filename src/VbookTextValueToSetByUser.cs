using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One user-settable option set up in the inspector. vbookTextValueToSave holds its name and its
/// default value.
/// </summary>
[System.Serializable]
public class VbookTextValueToSetByUser
{
    public SettingsStringValue vbookTextValueToSave;
    public GameObject prefab;
    public Transform container;

    public TypeOfUiElementVbookTextSettings typeOfUiElementVbookTextSettings;

    /// <summary>
    /// A dropdown needs options here or in the appearance data, because menu building stops at the
    /// first dropdown with none.
    /// </summary>
    public List<string> dropdownOptions;

    public TypeOfDropDownVbookTextSettings typeOfDropDownVbookTextSettings;

    public List<Color> dropDownColors;
    public bool dropdownTextsInvisible;

    public float minValue;
    public float maxValue;

    [TextArea]
    public string description;

    public GameEvent eventToRaiseForSetNewValue;

    /// <summary>
    /// An entry shows only on the platforms whose flag is true.
    /// </summary>
    public bool isForPc = true;
    public bool isForMobile = true;
    public bool isForVr = true;

}
