/*
 * Runs a tab bar where one tab is highlighted and its panel shown. Start gathers the
 * SettingsTabButton children, colours the active ones as inactive and selects the first.
 * SetActiveButton hides and recolours the previous tab before highlighting and showing the new
 * one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsTabsHandler : MonoBehaviour
{
    public Color activeButtonColor = Color.yellow;
    public Color inactiveButtonColor = Color.white;

    private List<SettingsTabButton> listOfSettingTabButtons;
    private SettingsTabButton currentActiveButton;

    private void Start()
    {
        listOfSettingTabButtons = new List<SettingsTabButton>();
        // GetComponentsInChildren without includeInactive skips inactive tabs. At least one active
        // tab must be found, since Start then selects index 0.
        listOfSettingTabButtons.AddRange(GetComponentsInChildren<SettingsTabButton>());

        foreach (var tabButton in listOfSettingTabButtons)
        {
            if (tabButton.gameObject.activeInHierarchy)
            {
                tabButton.buttonImage.color = inactiveButtonColor;
            }

        }
        SetActiveButton(listOfSettingTabButtons[0]);
    }

    public void SetActiveButton(SettingsTabButton newActiveButton)
    {
        if (currentActiveButton != null)
        {
            currentActiveButton.buttonImage.color = inactiveButtonColor;
            currentActiveButton.tabSettingsToEnable.SetActive(false);
        }

        currentActiveButton = newActiveButton;
        currentActiveButton.buttonImage.color = activeButtonColor;
        currentActiveButton.tabSettingsToEnable.SetActive(true);

    }
}
