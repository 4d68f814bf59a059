/*
 * Header for one collapsible settings section. A click asks the handler to open or close the
 * linked section, and the handler calls ArrowDown to rotate the arrow: -90 degrees for down, 90
 * for up.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsSectionButton : MonoBehaviour
{
    public GameObject sectionSettingsToEnable;
    /// <summary>
    /// Starts true, so ArrowDown(true) does nothing until the arrow has been turned up once.
    /// </summary>
    private bool isDown = true;

    [SerializeField]
    private RectTransform arrowImageT;

    [HideInInspector]
    public SettingsSectionsHandler settingsSectionHandler;
    public void SetActiveSection()
    {
        settingsSectionHandler.SetActiveSection(this);
    }

    public void ArrowDown(bool down)
    {
        if (down == isDown)
        {
            return;
        }
        // Imposta la rotazione in base allo stato della freccia
        var targetrotation = down ? Quaternion.Euler(0f, 0f, -90f) : Quaternion.Euler(0f, 0f, 90f);
        arrowImageT.localRotation = targetrotation;

        isDown = down;
    }
}
