/*
 * Controls how the book text is shown and scrolled. It applies fonts and colours chosen by name or
 * hex text from the appearance asset, sets scroll sensitivity and deceleration, and runs an
 * autoscroll coroutine. Autoscroll runs only while a speed above zero has been set through
 * StartAutoScrolling and the user has switched it on with the button. isScrolling caches that
 * combined condition, and the ScrollToBottom loop exits once it turns false. OnUiWorldSpaceChanged
 * pauses scrolling in the Full layout and resumes it in Normal.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VbookTextHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text vbookText;
    [SerializeField] private ScrollRect vbookScrollRect;
    [SerializeField] private Button autoscrollButton;
    [SerializeField] private TMP_Text logText;
    [SerializeField] private GameObject autoScrollIconImageOff, autoScrollIconImageOn;
    [SerializeField] private UIAppearanceDataSO uiAppearanceDataSO;

    private bool isScrolling;
    private Coroutine scrollCoroutine;
    private float autoScrollSpeed;
    private float lastContentHeight;
    private bool userWantTheAutoScroll;
    private ContentSizeFitter contentSizeFitter;
    [SerializeField] private string notEnoghContentToScrollMsg = "Auto-scroll is eager, but the content’s a bit too short!";
    /// <summary>
    /// Base ScrollRect deceleration; SetDecellarationRate scales it, so a multiplier of 2 gives
    /// 0.27.
    /// </summary>
    [SerializeField] private float startDecelerationRate = 0.135f;
    [SerializeField] private bool autoScrollCanBeNotInteractable = true;
   
    void Start()
    {
        if (autoscrollButton != null)
            OnUiWorldSpaceChanged(TypeOfWorldSpaceState.Normal);

        contentSizeFitter = GetComponentInParent<ContentSizeFitter>(true);
    }

    private void OnDisable()
    {
        if(autoscrollButton != null)
        {
            // Making the button non-interactable, when allowed, also makes SwitchImageAutoScroll
            // show the off icon.
            if (autoscrollButton.interactable && autoScrollCanBeNotInteractable)
                autoscrollButton.interactable = false;
        }

        if (autoscrollButton != null)
            SwitchImageAutoScroll();
    }

    public void OnUiWorldSpaceChanged(TypeOfWorldSpaceState typeOfWorldSpaceState)
    {
        if (autoscrollButton == null)
            return;

        switch (typeOfWorldSpaceState)
        {
            case TypeOfWorldSpaceState.Normal:
                // Restarts the coroutine from the stored speed; isScrolling is still true because
                // the Full case stops only the coroutine.
                if (isScrolling && autoScrollSpeed > 0)
                {
                    StartAutoScrolling(autoScrollSpeed);
                }

                if (!autoscrollButton.interactable)
                    autoscrollButton.interactable = true;

                break;
            case TypeOfWorldSpaceState.Full:
                if (autoscrollButton.interactable && autoScrollCanBeNotInteractable)
                    autoscrollButton.interactable = false;

                // Only the coroutine stops and isScrolling stays true, so a later Normal resumes
                // scrolling.
                if (isScrolling && scrollCoroutine != null)
                    StopCoroutine(scrollCoroutine);

                break;
            case TypeOfWorldSpaceState.EyeClosed: break;
            case TypeOfWorldSpaceState.Invisible: break;
        }

        SwitchImageAutoScroll();
    }

    public void SetTextFont(string fontName)
    {
        foreach (var font in uiAppearanceDataSO.vbookTextFonts)
        {
            // An unknown name leaves the font unchanged; if names repeat, the last match wins.
            if (font.name == fontName)
            {
                vbookText.font = font;
            }

            // Whenever the font list is not empty, the parent ContentSizeFitter is switched back
            // on, whether or not a name matched.
            if (contentSizeFitter != null && !contentSizeFitter.enabled)
                contentSizeFitter.enabled = true;
        }
    }

    public void SetTextColor(string newColor)
    {
        foreach (var color in uiAppearanceDataSO.vbookTextColors)
        {
            // Colours are matched by their hex text from StringUtilities, so newColor must use
            // that same format; no match leaves the colour unchanged.
            if (StringUtilities.ColorToHexText(color) == newColor)
            {
                vbookText.color = color;
            }
        }
    }

    public void SetScrollSensitivity(float scrollSensitivity)
    {
        if (vbookScrollRect.scrollSensitivity != scrollSensitivity)
            vbookScrollRect.scrollSensitivity = scrollSensitivity;
    }

    public void SetDecellarationRate(float decelerationRateMultiplier)
    {
        float newSlope = startDecelerationRate * decelerationRateMultiplier;
        if (vbookScrollRect.decelerationRate != newSlope)
            vbookScrollRect.decelerationRate = newSlope;
    }

    public void ToggleAutoScroll()
    {
        if (!isScrolling)
        {
            StartAutoscroll();
        }
        else if (isScrolling)
        {
            StopAutoscroll();
        }
    }

    private void StartAutoscroll()
    {
        userWantTheAutoScroll = true;
        StartAutoScrolling(autoScrollSpeed);

        if (logText == null)
            return;

        // A hidden vertical scrollbar is taken to mean there is too little content, so a timed
        // warning is shown. Scrolling has already started above and waits in ScrollToBottom until
        // the content grows.
        if(logText.text.Equals(string.Empty) && !vbookScrollRect.verticalScrollbar.gameObject.activeSelf)
        {
            UnityLogger.LogWithTimer(logText, notEnoghContentToScrollMsg, uiAppearanceDataSO.warningLogTextColor);
            return;
        }                    

        // Clears only this class's own warning once the scrollbar shows, leaving any other log
        // text alone.
        if (logText.text.Equals(notEnoghContentToScrollMsg) && vbookScrollRect.verticalScrollbar.gameObject.activeSelf)
            logText.text = string.Empty;
    }

    public void StopAutoscroll()
    {
        userWantTheAutoScroll = false;
        // Re-running with the same speed after clearing the user flag sets isScrolling to false,
        // which ends the coroutine loop on its next pass and updates the icon.
        StartAutoScrolling(autoScrollSpeed);

        if (logText == null)
            return;

        if (logText.text.Equals(notEnoghContentToScrollMsg))
            logText.text = string.Empty;
    }

    private void SwitchImageAutoScroll()
    {
        // The on icon shows only while scrolling and the button is interactable. In Full, with the
        // button made non-interactable, the off icon appears even though isScrolling stays true.
        bool shouldShowOn = isScrolling && autoscrollButton.interactable;

        if (autoScrollIconImageOff.activeSelf == shouldShowOn)
            autoScrollIconImageOff.SetActive(!shouldShowOn);

        if (autoScrollIconImageOn.activeSelf != shouldShowOn)
            autoScrollIconImageOn.SetActive(shouldShowOn);
    }

    /// <summary>
    /// Starts automatic scrolling towards the bottom of the content
    /// </summary>
    public void StartAutoScrolling(float scrollSpeed)
    {
        autoScrollSpeed = scrollSpeed;

        if (scrollSpeed > 0)
        {
            if (!autoscrollButton.gameObject.activeSelf)
                autoscrollButton.gameObject.SetActive(true);
        }
        else if (autoscrollButton.gameObject.activeSelf)
        {
            autoscrollButton.gameObject.SetActive(false);

            if(userWantTheAutoScroll == true) //in this way, if you restart the vrbook with autoscroll active it will be not active when is loaded
            {
                userWantTheAutoScroll = false;
            }
        }

        // For example, a speed of 30 with the user flag false gives false. A speed of 0 always
        // stops scrolling and also hides the button.
        isScrolling = scrollSpeed > 0 && userWantTheAutoScroll;

        if (isScrolling)
        {
            // Stops any earlier loop first, so two coroutines never move the content at the same
            // time.
            if (scrollCoroutine != null)
                StopCoroutine(scrollCoroutine);

            scrollCoroutine = StartCoroutine(ScrollToBottom());
        }

        SwitchImageAutoScroll();
    }

    private IEnumerator ScrollToBottom()
    {
        RectTransform content = vbookScrollRect.content;

        while (isScrolling)
        {
            float currentHeight = content.rect.height;
            float viewportHeight = vbookScrollRect.viewport.rect.height;
            // Largest scroll offset, where the content's bottom meets the viewport's bottom; for
            // example, content of 1500 and a viewport of 600 give 900.
            float targetPositionY = currentHeight - viewportHeight;

            // While the content is no taller than the viewport, it polls every 0.5 s instead of
            // moving, and leaves early once scrolling is turned off.
            while (currentHeight <= viewportHeight && isScrolling)
            {
                yield return new WaitForSeconds(0.5f);
                currentHeight = content.rect.height;
                targetPositionY = currentHeight - viewportHeight;
            }

            if (currentHeight != lastContentHeight)
            {
                float currentScrollPosition = content.anchoredPosition.y;
                lastContentHeight = currentHeight;

                 content.anchoredPosition = new Vector2(content.anchoredPosition.x, currentScrollPosition);
            }

            if (content.anchoredPosition.y < targetPositionY)
            {
                // Speed is in units per second through Time.deltaTime; for example, 50 at 0.02 s
                // per frame moves 1 unit, capped at the target.
                float newPositionY = content.anchoredPosition.y + autoScrollSpeed * Time.deltaTime;

                content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Min(newPositionY, targetPositionY));
            }

            yield return null;
        }
    }

    public void RestartScrollContentToUpPosition()
    {
        // Sets the content's y back to 0, the position from which ScrollToBottom increases y, and
        // keeps x.
        vbookScrollRect.content.anchoredPosition = new Vector2(vbookScrollRect.content.anchoredPosition.x, 0f);
    }
}
