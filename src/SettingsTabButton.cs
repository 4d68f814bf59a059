/*
 * Links a settings tab button to the panel it shows and caches its own Image so the tabs handler
 * can recolour it.
 */
using UnityEngine.UI;
using UnityEngine;

public class SettingsTabButton : MonoBehaviour
{
    public GameObject tabSettingsToEnable;

    [HideInInspector]
    public Image buttonImage;

    private void Awake()
    {
        buttonImage = GetComponent<Image>();
    }
}
