/*
 * Values VbookTextSettings builds for each dropdown row. Index is the row's list position, which
 * SetValue later uses to find the setting.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropdownInitParams
{
    public ISettingsValues Settings { get; set; }
    public int Index { get; set; }
    public string Name { get; set; }
    public List<string> Options { get; set; }
    public string CurrentValue { get; set; }
    public TypeOfDropDownVbookTextSettings DropDownType { get; set; }
    public List<Color> ColorOptions { get; set; }
    public bool TextInvisible { get; set; }
}
