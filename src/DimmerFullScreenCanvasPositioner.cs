using UnityEngine;

/// <summary>
/// Places the dimming canvas just beyond the near clip plane of the parent camera, so it covers the
/// whole view without being clipped.
/// </summary>
public class DimmerFullScreenCanvasPositioner : MonoBehaviour
{
    private Camera mainCamera;
    private RectTransform canvasRectTransform;

    private void OnEnable()
    {
        canvasRectTransform = GetComponent<RectTransform>();
        
        // Trova la videocamera nel parent
        mainCamera = GetComponentInParent<Camera>();
        // With no camera in the parents the canvas keeps its current position.
        if (mainCamera == null)
        {
            MyDebug.LogError("Camera non trovata nel parent del Canvas. in gameobject " + gameObject.name);            
            return;
        }

        // Posiziona il canvas vicino al nearClipPlane
        PositionCanvasZ();
    }

    private void PositionCanvasZ()
    {
        // Usa la distanza del nearClipPlane
        float canvasZPosition = mainCamera.nearClipPlane; 

        // Sposta il canvas in avanti lungo l'asse Z (relativo alla videocamera)
        canvasRectTransform.localPosition = new Vector3(0, 0, canvasZPosition + 0.1f); 
    }
}
