/*
 * Stops the scroll view's content from taking clicks while it moves. Each value change of the
 * ScrollRect turns off raycasts and interactability on a CanvasGroup on the content. A coroutine
 * turns them back on once the normalized position has stayed within positionThreshold for
 * stableTime seconds. Awake finds or adds that CanvasGroup, Start forces clamped movement without
 * inertia and subscribes to value changes, and OnDisable restores input.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class DisableButtonsOnScroll : MonoBehaviour
{
    public float stableTime = 0.5f;          // How long it must stay still to re-enable raycasting
    public float positionThreshold = 0.02f; // Minimum movement to consider as motion

    private ScrollRect scrollRect;
    /// <summary>
    /// Found or added on the content in Awake; stays null when the ScrollRect has no content.
    /// </summary>
    private CanvasGroup canvasGroupToBlockRayWhileScroll;
    private Vector2 lastPosition;
    private Coroutine checkCoroutine;
    private bool isChecking = false;
    /// <summary>
    /// Time.time of the last detected movement; the coroutine runs until stableTime has passed
    /// since this value.
    /// </summary>
    private float lastTimeMoved;

    private void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        if (scrollRect.content != null)
        {
            canvasGroupToBlockRayWhileScroll = scrollRect.content.GetComponent<CanvasGroup>();
            if (canvasGroupToBlockRayWhileScroll == null)
            {
                canvasGroupToBlockRayWhileScroll = scrollRect.content.gameObject.AddComponent<CanvasGroup>();
            }
        }
        else
        {
            MyDebug.LogError("ScrollRect content is missing! in scrollview " + name);
        }
    }

    private void Start()
    {
        // Clamped movement and no inertia make the content stop when the drag stops, so no bounce
        // or coasting keeps changing the position after release.
        if (scrollRect.movementType != ScrollRect.MovementType.Clamped)
        {
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
        }

        if (scrollRect.inertia)
        {
            scrollRect.inertia = false;
        }
        // Seeds the reference position so the first comparison in the coroutine has a baseline.
        lastPosition = scrollRect.normalizedPosition;

        scrollRect.onValueChanged.AddListener(OnScroll);
    }

    private void OnDestroy()
    {
        scrollRect.onValueChanged.RemoveListener(OnScroll);
    }

    private void OnScroll(Vector2 position)
    {
        // Disable raycasting while scrolling
        if (canvasGroupToBlockRayWhileScroll.blocksRaycasts)
        {
            // The flags are only written when raycasts are still on, so only the first value
            // change of a scroll touches them.
            canvasGroupToBlockRayWhileScroll.blocksRaycasts = false;
            canvasGroupToBlockRayWhileScroll.interactable = false;
        }

        // Store current scroll state
        lastPosition = position;
        lastTimeMoved = Time.time;

        // Restart check coroutine
        if (isChecking)
        {
            // Each scroll event cancels the running check and starts a new one, so the wait is
            // measured from the latest movement.
            StopCoroutine(checkCoroutine);
            isChecking = false;
        }
        if (!isChecking)
        {
            checkCoroutine = StartCoroutine(WaitForStableScroll());
        }
    }

    private IEnumerator WaitForStableScroll()
    {
        isChecking = true;

        // Example: with stableTime 0.5 and the last movement at t=2.0, the loop runs until
        // Time.time reaches 2.5. Any frame where the position has moved more than
        // positionThreshold (0.02 in normalized units) since lastPosition pushes that end time
        // forward.
        while ((Time.time - lastTimeMoved) < stableTime)
        {
            float distance = Vector2.Distance(scrollRect.normalizedPosition, lastPosition);
            if (distance > positionThreshold)
            {
                lastPosition = scrollRect.normalizedPosition;
                lastTimeMoved = Time.time;
            }

            yield return null; // Wait a frame
        }

        // Re-enable raycasting
        canvasGroupToBlockRayWhileScroll.blocksRaycasts = true;
        canvasGroupToBlockRayWhileScroll.interactable = true;
        isChecking = false;
    }

    /// <summary>
    /// Stops a running check and restores input, so the content is not left blocked when the
    /// component is disabled mid-scroll.
    /// </summary>
    private void OnDisable()
    {
        if (isChecking)
        {
            StopCoroutine(checkCoroutine);
            isChecking = false;
        }
        canvasGroupToBlockRayWhileScroll.blocksRaycasts = true;
        canvasGroupToBlockRayWhileScroll.interactable = true;
    }

}
