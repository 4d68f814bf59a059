/*
 * Test helper for canvas background values. Static methods reach the instance stored in me, and
 * Start shows or hides the test label's parent according to testActive.
 * GenerateRandomCanvasTypeForTEST picks a random background value and writes it on that label.
 */
using TMPro;
using UnityEngine;
public class TestWorldCanvasColor : MonoBehaviour
{
    /// <summary>
    /// This is set in Awake, so the static methods need an instance to have awoken before they are
    /// called.
    /// </summary>
    static TestWorldCanvasColor me;

    public bool testActive;

    public UIAppearanceDataSO uIAppearanceDataSO;
    public Color[] hexColors;

    public TMP_Text testCanvasBackgroundText;

    void Awake()
    {
        me = this;
    }

    void Start()
    {
        if (!testActive)
        {

            if (testCanvasBackgroundText != null)
            {
                if (testCanvasBackgroundText.transform.parent.gameObject.activeInHierarchy)
                {
                    testCanvasBackgroundText.transform.parent.gameObject.SetActive(false);
                }
            }
       
        }

        if (testActive)
        {
            if (testCanvasBackgroundText != null)
            {
                if (!testCanvasBackgroundText.transform.parent.gameObject.activeInHierarchy)
                {
                    testCanvasBackgroundText.transform.parent.gameObject.SetActive(true);
                }
            }
        }
    }

    public static bool IsTESTWorldCanvasActive()
    {
        return me.testActive;
    }

    public static string GenerateRandomCanvasTypeForTEST()
    {
        string randomCanvasImageValue = string.Empty;

        int randomCanvasType = Random.Range(1, 6);  // Random tra 1 e 5 (inclusivo)

        switch (randomCanvasType)
        {
            case 1:
                // Picks an index from 0 to the texture count minus one, so three textures give
                // Image0, Image1 or Image2.
                randomCanvasImageValue = "Image" + Random.Range(0, me.uIAppearanceDataSO.canvasTextures.Count).ToString();
                break;
            case 2:
                // With no colors set, no value is chosen in this case and the returned string
                // stays as initialised.
                if (me.hexColors.Length > 0)
                {
                    randomCanvasImageValue = ColorToHex(me.hexColors[Random.Range(0, me.hexColors.Length)]);
                }
                break;
            case 3:
                randomCanvasImageValue = "RandomImage";
                break;
            case 4:
                randomCanvasImageValue = "RandomColor";
                break;
            case 5:
                randomCanvasImageValue = "Random";
                break;
        }

        if (me.testCanvasBackgroundText != null)
        {
            me.testCanvasBackgroundText.text = "TEST canvasImage: " + randomCanvasImageValue;
        }

        return randomCanvasImageValue;
    }


    /// <summary>
    /// Each channel is scaled by 255 and truncated, not rounded. Color(1, 0.5, 0, 1) gives 255,
    /// 127, 0, 255, so "#FF7F00FF", with alpha last.
    /// </summary>
    private static string ColorToHex(Color color)
    {
        return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}",
                             (int)(color.r * 255),
                             (int)(color.g * 255),
                             (int)(color.b * 255),
                             (int)(color.a * 255));
    }
}
