using System.Collections;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Splits the scroll content into viewport-wide pages and moves between them with timed scrolls
/// driven by the next and previous buttons.
/// </summary>
public class PagedScrollView : MonoBehaviour
{
    public ScrollRect scrollRect;
    public Button nextButton;
    public Button prevButton;
    private int currentPage = 0;
    public float scrollSpeed = 0.2f; // Durata dello scorrimento smooth
    private int totalPages = 1; // Default a 1 se si verificano errori
    private float[] pagePositions; // Memorizza la posizione snapping per ogni pagina

    private void Start()
    {
        // Disabilita il drag manuale e blocca l'inertia
        scrollRect.horizontal = false;
        // Drag and inertia are off, so the position changes only through the page buttons and the
        // page index stays in step with it.
        scrollRect.vertical = false;
        scrollRect.movementType = ScrollRect.MovementType.Clamped;
        scrollRect.inertia = false;
        RefreshPagination();
    }

    private void CalculatePages()
    {
        float visibleWidth = scrollRect.viewport.rect.width;
        // Uses the last child's right edge rather than the content width, so trailing empty space
        // past the last element adds no page.
        float totalContentWidth = GetLastElementRightEdge(); // Ora considera lo spazio vuoto
        // With a zero-width viewport, before layout, the old page count and positions are kept so
        // the division never runs.
        if (visibleWidth == 0)
        {
            return;
        }

        // Calcola il numero totale di pagine senza aggiungere pagine extra
        totalPages = Mathf.Max(1, Mathf.CeilToInt(totalContentWidth / visibleWidth));

        // Crea un array per memorizzare le posizioni snapping di ogni pagina
        pagePositions = new float[totalPages];
        // Positions are spread evenly over 0..1, for example 3 pages give 0, 0.5 and 1, so the
        // last page always ends flush with the right edge.
        for (int i = 0; i < totalPages; i++)
        {
            // Usa normalizzazione uniforme per evitare slittamenti
            pagePositions[i] = totalPages == 1 ? 0f : (float)i / (totalPages - 1);
        }

        // Assicura che la pagina attiva non superi il massimo
        currentPage = Mathf.Min(currentPage, totalPages - 1);
    }


    private float GetLastElementRightEdge()
    {
        Transform content = scrollRect.content;

        // Empty content gives width 0, which results in a single page.
        if (content.childCount == 0)
        {
            return 0;
        }

        RectTransform lastElement = content.GetChild(content.childCount - 1) as RectTransform;

        // Assumes the last child is the rightmost and has a left-side pivot and anchor. Any other
        // setup moves the measured edge.
        return lastElement.anchoredPosition.x + lastElement.rect.width;
    }

    public void NextPage()
    {
        if (currentPage < totalPages - 1)
        {
            currentPage++;
            // A click during a scroll starts a second coroutine alongside the first. The newer
            // target is set last, so it is where the scroll ends.
            StartCoroutine(ScrollToPosition(pagePositions[currentPage]));
        }
    }

    public void PrevPage()
    {
        if (currentPage > 0)
        {
            currentPage--;
            StartCoroutine(ScrollToPosition(pagePositions[currentPage]));
        }
    }

    private IEnumerator ScrollToPosition(float targetPosition)
    {
        float start = scrollRect.horizontalNormalizedPosition;
        float elapsed = 0;

        // A scrollSpeed of 0 or less skips the loop and snaps straight to the target.
        while (elapsed < scrollSpeed)
        {
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(start, targetPosition, elapsed / scrollSpeed);
            elapsed += Time.deltaTime;
            yield return null;
        }

        scrollRect.horizontalNormalizedPosition = targetPosition;
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        prevButton.interactable = currentPage > 0;
        nextButton.interactable = currentPage < totalPages - 1;
    }

    /// <summary>
    /// The layout must be rebuilt before measuring, otherwise the child positions and sizes are
    /// from the previous frame. Call this after content changes.
    /// </summary>
    public void RefreshPagination()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        CalculatePages();
        UpdateButtons();
    }
}
