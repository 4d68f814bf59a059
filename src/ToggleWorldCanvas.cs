/*
 * Runs the eye button that cycles a world-space text panel through three layouts: everything
 * shown; scroll view hidden with the listed elements moved to their up anchors; and everything
 * hidden. Every layout change goes through TransitionUIState, which sets the scroll view, the
 * upper element and the listed elements, refreshes the separator, ring and virtual input canvas,
 * and swaps the eye sprite. The matching TypeOfWorldSpaceState is raised through a GameEvent only
 * when it differs from the last one. UpdateUIBasedOnText reacts to the text becoming empty or
 * filled. OnNoMainPanelToggled forces the full layout while a side panel is open and restores the
 * saved layout afterwards.
 */
using Priralio.LocalPlayerMovement;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ToggleWorldCanvas : MonoBehaviour
{
    [HideInInspector] public Button toggleCanvasButton;
    /// <summary>
    /// Set by other code before UpdateUIBasedOnText is called; it decides whether the scroll view
    /// hides or reopens by itself.
    /// </summary>
    [HideInInspector] public bool isTextEmpty;
    /// <summary>
    /// When false, SetToggleCanvasButtonInteractable leaves the button unchanged, except that it
    /// still disables it while a side panel is open.
    /// </summary>
    [HideInInspector] public bool canInteractWithEyeButton;

    public GameEvent uiWorldSpaceStateChangedEvent;
    /// <summary>
    /// Each entry is moved between its up and down reference anchors and shown or hidden as one of
    /// the bottom elements.
    /// </summary>
    public List<UIElementMoveData> elementsToMoveData;
    public GameObject scrollViewContainer;
    public GameObject upperElement;
    public Image eyeButtonImage;
    public Sprite eyeOpenSprite, eyeClosedSprite, eyeInvisibleSprite;
    public GameObject textAvailableSeparator;
    public GameObject ringEye;

    /// <summary>
    /// While any of these is active in the hierarchy, the eye button is forced non-interactable.
    /// </summary>
    [SerializeField] private List<GameObject> listOfNoMainPanels;

    /// <summary>
    /// Last type raised through the event. OnTypeWorldSpaceStateChanged compares against it to drop
    /// repeats, and UpdateUIBasedOnText checks it for Full.
    /// </summary>
    private TypeOfWorldSpaceState typeOfWorldSpaceState = TypeOfWorldSpaceState.Normal;
    [SerializeField] private GameObject virtualInputCanvas;
    [SerializeField] private Canvas renderModeCanvas;

    /// <summary>
    /// Captured in Start; if the virtual input canvas began inactive, HandleVirtualCanvasVisibility
    /// never changes it.
    /// </summary>
    private bool virtualInputCanvasDefaultActive = false;
    private enum UIState { AllVisible, ScrollViewInvisible, AllInvisible }
    private UIState currentState = UIState.AllVisible;
    /// <summary>
    /// True only after the user closed the eye from the fully visible layout. It keeps new text
    /// from reopening the scroll view, and it drives the ring.
    /// </summary>
    private bool hasUserPressedButtonToCloseEye = false;
    /// <summary>
    /// Layout to restore when a side panel closes. It is saved when the panel opens and is also
    /// overwritten at the end of every UpdateUIBasedOnText.
    /// </summary>
    private UIState previousState;

    private void Awake()
    {
        toggleCanvasButton = GetComponent<Button>();
    }

    void Start()
    {
        if (textAvailableSeparator.activeInHierarchy)
            textAvailableSeparator.SetActive(false);

        if (ringEye.activeInHierarchy)
            ringEye.SetActive(false);

        if(virtualInputCanvas != null)
            virtualInputCanvasDefaultActive = virtualInputCanvas.activeInHierarchy;

        // The field starts as Normal, so this call raises no event at start-up.
        OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.Normal);
    }

    public bool IsOneOfNoMainPanelActive()
    {
        for (int i = 0; i < listOfNoMainPanels.Count; i++)
        {
            if (listOfNoMainPanels[i].activeInHierarchy)
                return true;
        }

        return false;
    }

    public void SetToggleCanvasButtonInteractable(bool interactable)
    {
        // An open side panel overrides both the requested value and canInteractWithEyeButton.
        if(IsOneOfNoMainPanelActive())
        {
            if (toggleCanvasButton.interactable)
                toggleCanvasButton.interactable = false;
            return;
        }

        if (!canInteractWithEyeButton)
            return;


        if (toggleCanvasButton.interactable != interactable)
        {
            toggleCanvasButton.interactable = interactable;
        }
    }

    public void ToggleWorldCanvasClick()
    {
        // Each click advances one step: AllVisible to ScrollViewInvisible, to AllInvisible, and
        // back to AllVisible.
        switch (currentState)
        {
            case UIState.AllVisible:
                // Marks the close as the user's choice, which turns on the ring and stops new text
                // from reopening the scroll view.
                hasUserPressedButtonToCloseEye = true;

                TransitionUIState(
                    scrollViewVisible: false, 
                    uiDownMoveUp: true, 
                    bottomElementVisible: true, 
                    upperElementVisible: true, 
                    newState: UIState.ScrollViewInvisible, 
                    buttonSprite: eyeClosedSprite);

                OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.EyeClosed);
                break;
            case UIState.ScrollViewInvisible:
                hasUserPressedButtonToCloseEye = false;

                TransitionUIState(
                    scrollViewVisible: false, 
                    uiDownMoveUp: false, 
                    bottomElementVisible: false, 
                    upperElementVisible: false,
                    newState: UIState.AllInvisible, 
                    buttonSprite: eyeInvisibleSprite);

                OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.Invisible);
                break;
            case UIState.AllInvisible:
                hasUserPressedButtonToCloseEye = false;

                TransitionUIState(
                    scrollViewVisible: true, 
                    uiDownMoveUp: false, 
                    bottomElementVisible: true, 
                    upperElementVisible: true, 
                    newState: UIState.AllVisible, 
                    buttonSprite: eyeOpenSprite);

                OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.Normal);
                break;
        }
    }

    private void OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState newType)
    {
        // Repeats are dropped, so listeners only hear real changes; for example, raising EyeClosed
        // twice in a row sends one event.
        if (typeOfWorldSpaceState != newType)
        {
            typeOfWorldSpaceState = newType;
            uiWorldSpaceStateChangedEvent.Raise(newType);
        }
    }

    private void TransitionUIState(
        bool scrollViewVisible, 
        bool uiDownMoveUp, 
        bool bottomElementVisible, 
        bool upperElementVisible, 
        UIState newState, 
        Sprite buttonSprite)
    {
        if (scrollViewContainer.activeInHierarchy != scrollViewVisible)
            scrollViewContainer.SetActive(scrollViewVisible);

        if (upperElement.activeInHierarchy != upperElementVisible)
            upperElement.SetActive(upperElementVisible);

        // currentState is stored before the refresh steps because the separator check reads it.
        // The virtual canvas check reads the scroll view state set just above.
        MoveObjectsToState(uiDownMoveUp);
        SetObjectsVisibility(bottomElementVisible);
        currentState = newState;

        HandleSeparatorVisibility();
        HandleRingVisibility();
        HandleVirtualCanvasVisibility();
        eyeButtonImage.sprite = buttonSprite;
    }

    private void MoveObjectsToState(bool isMoveUp)
    {
        foreach (var data in elementsToMoveData)
        {
            // Copies anchors and anchored position from the chosen reference; pivot and size are
            // left as they are.
            RectTransform targetT = isMoveUp ? data.moveUpT : data.moveDownT;
            data.uiElement.anchorMin = targetT.anchorMin;
            data.uiElement.anchorMax = targetT.anchorMax;
            data.uiElement.anchoredPosition = targetT.anchoredPosition;
        }
    }

    private void SetObjectsVisibility(bool isVisible)
    {
        foreach (var data in elementsToMoveData)
        {
            GameObject obj = data.uiElement.gameObject;
            // Only elements whose active-in-hierarchy state differs from the target are toggled.
            if (obj != null && obj.activeInHierarchy != isVisible)
            {
                obj.SetActive(isVisible);
            }
        }
    }

    public void UpdateUIBasedOnText()
    {
        switch (currentState)
        {
            case UIState.AllVisible:
                if (isTextEmpty)
                {
                    // When Full was last raised (a side panel is open), only the stored state
                    // changes and the full layout stays on screen. Because previousState is then
                    // set from it below, closing the panel restores the closed layout.
                    if (typeOfWorldSpaceState != TypeOfWorldSpaceState.Full)
                    {
                        TransitionUIState(
                            scrollViewVisible: false, 
                            uiDownMoveUp: true, 
                            bottomElementVisible: true, 
                            upperElementVisible: true, 
                            newState: UIState.ScrollViewInvisible, 
                            buttonSprite: eyeClosedSprite);

                        OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.EyeClosed);
                    }
                    else
                    {
                        currentState = UIState.ScrollViewInvisible;
                    }
                }

                HandleRingVisibility();
                HandleVirtualCanvasVisibility();
                break;
            case UIState.ScrollViewInvisible:
                // Reopens only when text has arrived and the scroll view was hidden by empty text
                // rather than by the user.
                if (!isTextEmpty && !hasUserPressedButtonToCloseEye)
                {

                    TransitionUIState(
                        scrollViewVisible: true, 
                        uiDownMoveUp: false, 
                        bottomElementVisible: true, 
                        upperElementVisible: true,
                        newState: UIState.AllVisible, 
                        buttonSprite: eyeOpenSprite);

                    OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.Normal);
                }

                HandleSeparatorVisibility();
                HandleRingVisibility();
                HandleVirtualCanvasVisibility();
                break;
            case UIState.AllInvisible:

                HandleRingVisibility();
                HandleVirtualCanvasVisibility();
                break;
        }

        // Recorded after every update, so OnNoMainPanelToggled(false) returns to the layout the
        // text last produced.
        previousState = currentState;
    }

    private void HandleSeparatorVisibility()
    {
        // True only when there is text but the scroll view is hidden, that is, when text exists
        // but is not displayed.
        bool condition = !isTextEmpty && currentState == UIState.ScrollViewInvisible;

        if (textAvailableSeparator.activeInHierarchy != condition)
            textAvailableSeparator.SetActive(condition);
    }

    private void HandleRingVisibility()
    {
        if (ringEye.activeInHierarchy != hasUserPressedButtonToCloseEye)
            ringEye.SetActive(hasUserPressedButtonToCloseEye);
    }

    public void HandleVirtualCanvasVisibility()
    {
        // Only a virtual canvas that was active at start is managed here.
        if(virtualInputCanvas != null && virtualInputCanvasDefaultActive)
        {
            // A hidden scroll view brings the virtual canvas back. With the scroll view showing,
            // the canvas is hidden only while the render mode canvas is ScreenSpaceOverlay.
            if (!virtualInputCanvas.activeInHierarchy && !scrollViewContainer.activeInHierarchy)
            {
                virtualInputCanvas.SetActive(true);
                return;
            }

            if (virtualInputCanvas.activeInHierarchy && scrollViewContainer.activeInHierarchy && renderModeCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                virtualInputCanvas.SetActive(false);
            }

        }
    }

    public void OnNoMainPanelToggled(bool isOpen)
    {
        if (isOpen)
        {
            // Saved before the full layout is forced, so the close branch can restore it.
            previousState = currentState;

            TransitionUIState(
                scrollViewVisible: true, 
                uiDownMoveUp: false, 
                bottomElementVisible: true, 
                upperElementVisible: true,
                newState: UIState.AllVisible, 
                buttonSprite: eyeOpenSprite
                );

            // Full is raised even though currentState becomes AllVisible; this is how
            // UpdateUIBasedOnText detects an open panel.
            OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.Full);
            return;
        }

        switch (previousState)
        {
            case UIState.AllVisible:
                // previousState can read AllVisible while the user's close is still recorded, for
                // example when UpdateUIBasedOnText ran while the panel was open. The flag then
                // decides between reopening and restoring the closed eye.
                if (!hasUserPressedButtonToCloseEye)
                {
                    TransitionUIState(
                        scrollViewVisible: true, 
                        uiDownMoveUp: false, 
                        bottomElementVisible: true, 
                        upperElementVisible: true,
                        newState: UIState.AllVisible, 
                        buttonSprite: eyeOpenSprite
                        );

                    OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.Normal);
                }
                else
                {
                    TransitionUIState(
                        scrollViewVisible: false, 
                        uiDownMoveUp: true, 
                        bottomElementVisible: true, 
                        upperElementVisible: true,
                        newState: UIState.ScrollViewInvisible,
                        buttonSprite: eyeClosedSprite);

                    OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.EyeClosed);
                }
                break;
            case UIState.ScrollViewInvisible:

                TransitionUIState(
                    scrollViewVisible: false,
                    uiDownMoveUp: true, 
                    bottomElementVisible: true, 
                    upperElementVisible: true,
                    newState: UIState.ScrollViewInvisible,
                    buttonSprite: eyeClosedSprite
                    );

                OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.EyeClosed);
                break;
            case UIState.AllInvisible:

                TransitionUIState(
                    scrollViewVisible: false,
                    uiDownMoveUp: false,
                    bottomElementVisible: false,
                    upperElementVisible: false,
                    newState: UIState.AllInvisible,
                    buttonSprite: eyeInvisibleSprite
                    );
                OnTypeWorldSpaceStateChanged(TypeOfWorldSpaceState.Invisible);
                break;
        }
    }
}

/// <summary>
/// Serializable so that lists of it can be edited in the Inspector. The two reference rects hold
/// the target anchors and positions for the up and down layouts.
/// </summary>
[System.Serializable]
public class UIElementMoveData
{
    public RectTransform uiElement;
    public RectTransform moveUpT;
    public RectTransform moveDownT;
}
