/*
 * Sizes and shows a dim panel to match the world-space UI state, and copies its colour to other
 * images. Start activates the panel, caches its Image and applies the normal layout.
 * HandleWorldSpaceStateDimPanelSize then copies one of three reference RectTransforms for each
 * state, or hides the panel for Invisible. SetDimOutImages relies on Start having run, since it
 * reads the Image colour cached there, and the set of images it recolours depends on the platform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIWorldSpaceDimHandler : MonoBehaviour
{
    [SerializeField] private RectTransform uiWorldSpaceDimPanel;
    [SerializeField] private RectTransform normalTransform;
    [SerializeField] private RectTransform fullTransform;
    [SerializeField] private RectTransform eyeClosedTransform;
    [SerializeField] private FileManagersDataSO fileManagersDataSO;
    public ToggleWorldCanvas toggleWorldCanvas;

    [SerializeField] private List<Image> imagesOfButtonsOutToDim;
    [SerializeField] private List<Image> imagesOutToDimOverlayPcMobile;
    [SerializeField] private List<Image> imagesOutToDimOverlayMobileOnly;

    private Image mainDimImage;

    void Start()
    {
        if (!uiWorldSpaceDimPanel.gameObject.activeInHierarchy)
            uiWorldSpaceDimPanel.gameObject.SetActive(true);

        mainDimImage = uiWorldSpaceDimPanel.GetComponent<Image>();
        ApplyTransform(normalTransform);
    }

    public void HandleWorldSpaceStateDimPanelSize(TypeOfWorldSpaceState typeOfWorldSpaceState)
    {
        // Any state other than Invisible reactivates the panel, so leaving Invisible shows it
        // again before it is resized.
        if (typeOfWorldSpaceState != TypeOfWorldSpaceState.Invisible && !uiWorldSpaceDimPanel.gameObject.activeInHierarchy)
            uiWorldSpaceDimPanel.gameObject.SetActive(true);

        switch (typeOfWorldSpaceState)
        {
            case TypeOfWorldSpaceState.Normal:
                ApplyTransform(normalTransform);
                break;
            case TypeOfWorldSpaceState.Full:
                ApplyTransform(fullTransform);
                break;
            case TypeOfWorldSpaceState.EyeClosed:
                ApplyTransform(eyeClosedTransform);
                break;
            case TypeOfWorldSpaceState.Invisible:
                uiWorldSpaceDimPanel.gameObject.SetActive(false);
                break;
        }
    }

    private void ApplyTransform(RectTransform reference)
    {
        // Offsets are copied rather than size, so under the copied anchors the panel's edges land
        // where the reference's edges are.
        uiWorldSpaceDimPanel.anchorMin = reference.anchorMin;
        uiWorldSpaceDimPanel.anchorMax = reference.anchorMax;
        uiWorldSpaceDimPanel.offsetMin = reference.offsetMin;
        uiWorldSpaceDimPanel.offsetMax = reference.offsetMax;
        uiWorldSpaceDimPanel.pivot = reference.pivot;
        uiWorldSpaceDimPanel.localScale = reference.localScale;
    }

    public void SetDimOutImages()
    {
        for(int i = 0; i < imagesOfButtonsOutToDim.Count; i++)
        {
            imagesOfButtonsOutToDim[i].color = mainDimImage.color;
        }

        // Button images always take the dim colour. The overlay list is added on every platform
        // except VR, and the mobile list only on mobile.
        if (fileManagersDataSO.currentPlatform != AppPlatform.isVr)
        {
            for (int j = 0; j < imagesOutToDimOverlayPcMobile.Count; j++)
            {
                imagesOutToDimOverlayPcMobile[j].color = mainDimImage.color;
            }
        }

        if (fileManagersDataSO.currentPlatform == AppPlatform.isMobile)
        {
            for (int k = 0; k < imagesOutToDimOverlayMobileOnly.Count; k++)
            {
                imagesOutToDimOverlayMobileOnly[k].color = mainDimImage.color;
            }
        }
    }
}
