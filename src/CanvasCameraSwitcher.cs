/*
 * Points a world-space Canvas on the same GameObject at one of two cameras, once, in Start. It
 * picks the VR camera when the shared platform data says the app runs in VR and that camera is
 * set, otherwise the first-person camera. If neither can be used, or no Canvas is present, it logs
 * an error and leaves worldCamera as it was.
 */
using UnityEngine;

public class CanvasCameraSwitcher : MonoBehaviour
{
    // Assign your cameras in the inspector
    public Camera vrCamera;
    public Camera normalFirstPersonCamera;

    public FileManagersDataSO fileManagersDataSO;

    private Canvas worldSpaceCanvas;

    private void Awake()
    {
        worldSpaceCanvas = GetComponent<Canvas>();
    }

    private void Start()
    {
        if (worldSpaceCanvas == null)
        {
            MyDebug.LogError("missing Canvas in gameobject: " + gameObject.name);
            return;
        }
        
        if (fileManagersDataSO != null && fileManagersDataSO.currentPlatform == AppPlatform.isVr && vrCamera != null)
        {
            if (worldSpaceCanvas.worldCamera != vrCamera)
            {
                worldSpaceCanvas.worldCamera = vrCamera;
            }
        }
        else if (normalFirstPersonCamera != null)
        {
            if (worldSpaceCanvas.worldCamera != normalFirstPersonCamera)
            {
                worldSpaceCanvas.worldCamera = normalFirstPersonCamera;
            }
        }
        else
        {
            MyDebug.LogError("Errore: impossibile assegnare una camera al canvas world space");
        }
    }
}
