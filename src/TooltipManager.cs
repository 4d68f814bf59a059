/*
 * Shows a tooltip for a target that carries a TooltipButton, choosing the world-space or overlay
 * panel by that button's isWorldSpace flag. The chosen panel gets the message and is placed at the
 * target's position plus an offset from the shared settings asset, while the other panel is
 * hidden; HideTooltip turns both panels off.
 */
using UnityEngine;
using TMPro;

public class TooltipManager : MonoBehaviour
{
    public GameObject tooltipWorldSpace;  
    public GameObject tooltipOverlaySpace;    
    public TextMeshProUGUI tooltipWorldText;        
    public TextMeshProUGUI tooltipTextOverlay;

    [SerializeField] private FileManagersDataSO fileManagersDataSO;

    public void ShowTooltip(Transform target)
    {
        TooltipButton tooltipButton = target.GetComponent<TooltipButton>();

        // A target without a TooltipButton leaves whatever tooltip is showing unchanged.
        if (tooltipButton == null) return;

        if (tooltipButton.isWorldSpace)
        {            
            tooltipWorldText.text = tooltipButton.tooltipMessage;
            tooltipWorldSpace.SetActive(true);
            tooltipOverlaySpace.SetActive(false);

            // Imposta la posizione in World Space
            tooltipWorldSpace.transform.position = target.position + fileManagersDataSO.offsetWorldSpace;
        }
        else
        {
            tooltipTextOverlay.text = tooltipButton.tooltipMessage;
            tooltipOverlaySpace.SetActive(true);
            tooltipWorldSpace.SetActive(false);

            // Imposta la posizione in Screen Space
            tooltipOverlaySpace.transform.position = target.position + fileManagersDataSO.offsetOverlaySpace;
        }
    }

    public void HideTooltip()
    {
        if (tooltipWorldSpace != null)
        {
            tooltipWorldSpace.SetActive(false);
        }
        if (tooltipOverlaySpace != null)
        {
            tooltipOverlaySpace.SetActive(false);
        }
    }
}
