/*
 * Switches a Canvas between world space and full-screen overlay, swapping the mode icon and, if
 * the virtual input canvas was active at Start, hiding it in overlay and showing it again in world
 * space. Start records the world camera, size and layout when the canvas begins in world space.
 * SetOverlayMode saves the current parent and RectTransform before detaching and stretching the
 * canvas, and SetWorldSpaceMode reattaches it and restores that saved layout. ToggleCanvasMode
 * picks the direction from the current render mode. Start must run before the public methods,
 * which return early while canvasTransform or canvasScaler is unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasModeSwitcher : MonoBehaviour
{
    [SerializeField]
    private Canvas canvas;
    [SerializeField]
    private Sprite canvasWorldSprite;
    [SerializeField]
    private Sprite canvasOverlaySprite;
    [SerializeField]
    private Image canvasModeIcon;
    [SerializeField]
    private GameObject virtualInputCanvas;// solo per ricordarsi se la canvasVirtualInput era default active
    private CanvasScaler canvasScaler;
    private RectTransform canvasTransform;

    /// <summary>
    /// Parent and layout captured by SaveTransform; null until the first save, which
    /// RestoreTransform treats as nothing to restore.
    /// </summary>
    private RectTransformData originalRectTransformData;
    private Transform originalParent;
    
    private Camera worldSpaceCamera;
    /// <summary>
    /// Only captured when the canvas starts in world space; otherwise it stays (0, 0).
    /// </summary>
    private Vector2 worldSpaceCanvasSize;
    
    /// <summary>
    /// Snapshot taken at Start, so mode switches only hide or show the virtual input canvas when it
    /// was on by default.
    /// </summary>
    private bool virtualInputCanvasDefaultActive = false;
    
    private void Start()
    {
        canvasTransform = canvas.GetComponent<RectTransform>();

        if (canvas.renderMode == RenderMode.WorldSpace)
        {
            // Kept so ToggleCanvasMode can hand this camera back when returning to world space.
            worldSpaceCamera = canvas.worldCamera;

            SaveTransform();
            worldSpaceCanvasSize = canvasTransform.rect.size;
        }

        canvasScaler = canvas.GetComponent<CanvasScaler>();

        if (virtualInputCanvas != null)
        {
            virtualInputCanvasDefaultActive = virtualInputCanvas.activeInHierarchy;
        }
    }

    public void SetOverlayMode()
    {
        if (canvas == null || canvasTransform == null || canvasScaler == null)
        {
            return;
        }
        
        canvasModeIcon.sprite = canvasOverlaySprite;

        // il virtualInput è attivo?
        if (virtualInputCanvas != null && virtualInputCanvasDefaultActive && virtualInputCanvas.activeInHierarchy)
        {
            virtualInputCanvas.SetActive(false);
        }

        // Must run before SetParent(null) below, or the original parent would no longer be known.
        SaveTransform();

        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.worldCamera = null;
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        
        // Example: a world canvas sized 800x600 shown on a 1600x1200 screen gets a scale of 2 on
        // both axes.
        canvasScaler.referenceResolution = worldSpaceCanvasSize;//reset canvasScaler.referenceResolution to worldSpaceCanvasSize for retro compatibility in this screen mode but also when it's saved
        canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        
        // worldPositionStays is false, so local values are kept, and the next lines overwrite them
        // to stretch the rect with unit scale and no rotation.
        canvasTransform.SetParent(null, false);

        canvasTransform.anchorMin = Vector2.zero;
        canvasTransform.anchorMax = Vector2.one;
        canvasTransform.offsetMin = Vector2.zero;
        canvasTransform.offsetMax = Vector2.zero;
        canvasTransform.localScale = Vector3.one;

        canvasTransform.localRotation = Quaternion.identity;
        canvasTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
    }

    public void SetWorldSpaceMode(Camera worldCamera)
    {
        if (canvas == null || canvasTransform == null || canvasScaler == null)
        {
            return;
        }

        canvasModeIcon.sprite = canvasWorldSprite;

        // il virtualInput non è attivo?
        if (virtualInputCanvas != null && virtualInputCanvasDefaultActive && !virtualInputCanvas.activeInHierarchy)
        {
            virtualInputCanvas.SetActive(true);
        }

        // The camera passed in may be null; ToggleCanvasMode passes the one recorded at Start.
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.worldCamera = worldCamera;
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;

        RestoreTransform();
    }

    public void ToggleCanvasMode()
    {
        // Any mode other than WorldSpace, including ScreenSpaceCamera, leads to world space.
        if (canvas.renderMode == RenderMode.WorldSpace)
        {
            SetOverlayMode();
        }
        else
        {
            SetWorldSpaceMode(worldSpaceCamera);
        }
    }

    private void SaveTransform()
    {
        if (canvasTransform == null)
        {
            return;
        }
        
        originalParent = canvasTransform.parent;
        originalRectTransformData = new RectTransformData(canvasTransform);
    }

    private void RestoreTransform()
    {
        // A canvas that started in overlay has no world-space layout saved yet, so it keeps its own.
        if (canvasTransform == null || originalRectTransformData == null)
        {
            return;
        }

        // The parent is restored before the saved values, so the world-space position and rotation
        // put the canvas back where it was saved.
        canvasTransform.SetParent(originalParent, false);
        originalRectTransformData.ApplyTo(canvasTransform);
    }

    /// <summary>
    /// Snapshot of a RectTransform: position and rotation are world-space values, the rest are
    /// local or anchor-relative. ApplyTo writes them back in the same order, ending with
    /// anchoredPosition.
    /// </summary>
    private class RectTransformData
    {
        public Vector3 position;
        public Vector3 localScale;
        public Quaternion rotation;
        public Vector2 sizeDelta;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 pivot;
        public Vector2 anchoredPosition;

        public RectTransformData(RectTransform rectTransform)
        {
            position = rectTransform.position;
            localScale = rectTransform.localScale;
            rotation = rectTransform.rotation;
            sizeDelta = rectTransform.sizeDelta;
            anchorMin = rectTransform.anchorMin;
            anchorMax = rectTransform.anchorMax;
            pivot = rectTransform.pivot;
            anchoredPosition = rectTransform.anchoredPosition;
        }

        public void ApplyTo(RectTransform rectTransform)
        {
            rectTransform.position = position;
            rectTransform.localScale = localScale;
            rectTransform.rotation = rotation;
            rectTransform.sizeDelta = sizeDelta;
            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;
            rectTransform.pivot = pivot;
            rectTransform.anchoredPosition = anchoredPosition;
        }
    }
}
