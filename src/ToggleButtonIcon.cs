/*
 * Swaps between an on icon and an off icon. When defaultIsOff is true, Start shows iconOff and
 * hides iconOn, and does the reverse when it is false. ToggleIcon flips both icons.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButtonIcon : MonoBehaviour
{
    [SerializeField]
    private GameObject iconOn;
    [SerializeField]
    private GameObject iconOff;
    [SerializeField]
    private bool defaultIsOff = true;

    private void Start()
    {
        if (iconOff.activeSelf != defaultIsOff)
        {
            iconOff.SetActive(defaultIsOff);
        }
        if (iconOn.activeSelf == defaultIsOff)
        {
            iconOn.SetActive(!defaultIsOff);
        }
    }

    public void ToggleIcon()
    {
        // Attiva o disattiva le icone in base al loro stato attuale
        var iconOnState = !iconOn.activeSelf;
        var iconOffState = !iconOff.activeSelf;

        iconOn.SetActive(iconOnState);
        iconOff.SetActive(iconOffState);
    }
}
