/*
 * Forwards show and hide requests to a TooltipManager, first re-reading the parent canvas render
 * mode. If isWorldSpace started true, it then follows whether that canvas is currently world
 * space; otherwise it stays as set. Nothing happens unless both a manager and a parent canvas
 * exist.
 */
using UnityEngine;

public class TooltipButton : MonoBehaviour
{
    [TextArea] public string tooltipMessage;
    public TooltipManager tooltipManager;
    public bool isWorldSpace = true;

    private Canvas canvas;
    private bool isDefaultWorldSpace;

    private void Awake()
    {
        canvas = GetComponentInParent<Canvas>();
        isDefaultWorldSpace = isWorldSpace;
    }

    private void HandleRenderModeChanged(RenderMode newRenderMode)
    {
        if (!isDefaultWorldSpace)
            return;

        if(newRenderMode == RenderMode.WorldSpace)
        {
            isWorldSpace = true;
        }
        else
        {
            isWorldSpace = false;
        }
    }

    public void ShowTooltip(Transform buttonT)
    {
        if(tooltipManager == null || canvas == null)
            return;

        HandleRenderModeChanged(canvas.renderMode);
        tooltipManager.ShowTooltip(buttonT);
    }

    public void HideTooltip()
    {
        if (tooltipManager == null || canvas == null)
            return;

        HandleRenderModeChanged(canvas.renderMode);
        tooltipManager.HideTooltip();
    }
}
