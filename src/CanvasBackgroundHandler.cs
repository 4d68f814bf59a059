/*
 * Applies a background to a set of canvas Images, either as a flat tint over a white sprite or as
 * a texture on a shared material, and builds the color and image choice buttons from the
 * appearance data asset. A single instance stores itself in a static field during Awake, and every
 * static method works through that instance, so none can run before Awake.
 * InitializeBySettingsSaved resets to white, creates the buttons, then has the saved button apply
 * itself. The selected button, held in the static currentButton, drives the reset button state and
 * the data returned for saving. Random types are turned into a concrete image index or color
 * before being applied.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CanvasBackgroundHandler : MonoBehaviour
{
    public static Color userColor = Color.white;
    /// <summary>
    /// Instance that all static members go through; it is set in Awake, so a static call made
    /// before then dereferences null.
    /// </summary>
    static CanvasBackgroundHandler me;
    public static string userImageType = "";
    public static bool isAuto = true;
    public UIAppearanceDataSO uIAppearanceDataSO;
    public UnityEvent handleVbookCanvasBackgroundMethod;
    public ColorImageBackgroundButton autoButton;
    [SerializeField]Material backgroundMaterial;
    [SerializeField] List<Image> listCanvasBackGroundImage;
    [SerializeField] Sprite whiteSprite;

    [Header("Background Color/Image Settings")]
    [SerializeField] Transform backgroundColorScrollViewContent;
    [SerializeField] Transform backgroundImageScrollViewContent;
    [SerializeField] GameObject colorImageButtonPrefab;
    [SerializeField] Button resetButton = default;
    
    /// <summary>
    /// Selected background button; Reset, UpdateResetButtonState and CurrentButtonDataToSave
    /// compare against it or read it, and CurrentButtonDataToSave needs it to be non-null.
    /// </summary>
    public static ColorImageBackgroundButton currentButton = null;
    List<ColorImageBackgroundButton> listOfColorButtons;
    List<ColorImageBackgroundButton> listOfImageButtons;

    void Awake()
    {
        me = this;
    }

    public static void InitializeBySettingsSaved(CanvasBackGroundToSetByUser canvasBackgroundSaved) {
        SetBackgroundColor(Color.white);
        
        me.CreateCanvasButtonsGraphicCustomization();
        
        BackgroundButtonType backgroundButtonType = canvasBackgroundSaved.backgroundButtonType;
        // Clamp keeps a saved index inside the rebuilt list, e.g. index 7 with 5 color buttons
        // becomes 4; with an empty list the result is -1, which the Count checks below catch
        // before any indexing.
        int indexColorButton = Mathf.Clamp(canvasBackgroundSaved.defaultIndexButtonColor, 0, me.listOfColorButtons.Count - 1);
        int indexImageButton = Mathf.Clamp(canvasBackgroundSaved.defaultIndexButtonImage, 0, me.listOfImageButtons.Count - 1);

        switch (backgroundButtonType)
        {
            case BackgroundButtonType.Auto:
                me.autoButton.SetBackgroundByButton();
                break;

            case BackgroundButtonType.Image:
                // An empty list returns without applying any button, leaving the white background
                // set above.
                if (me.listOfImageButtons == null || me.listOfImageButtons.Count == 0)
                    return;
                me.listOfImageButtons[indexImageButton].SetBackgroundByButton();
                break;

            case BackgroundButtonType.Color:
                if (me.listOfColorButtons == null || me.listOfColorButtons.Count == 0)
                    return;
                me.listOfColorButtons[indexColorButton].SetBackgroundByButton();
                break;

            default:
                me.autoButton.SetBackgroundByButton();
                break;
        }
    }

    public void Reset()
    {
        // Does nothing when auto is already current, so the auto button is not applied a second
        // time.
        if (currentButton != autoButton)
        {
            autoButton.SetBackgroundByButton();
        }
    }

    public static void UpdateResetButtonState()
    {
        // The reset button is enabled only while a non-auto background is current, and
        // interactable is written only when its value would change.
        if (currentButton == me.autoButton && me.resetButton.interactable)
        {
            me.resetButton.interactable = false;
        } else if (currentButton != me.autoButton && !me.resetButton.interactable)
        {
            me.resetButton.interactable = true;
        }
    }

    public static CanvasBackGroundToSetByUser CurrentButtonDataToSave() {
        // Both indexes are copied whatever the type, but a color button sets only colorButtonIndex
        // and an image button only imageButtonIndex, so only the index matching the type comes
        // from this handler.
        return new CanvasBackGroundToSetByUser() {
            backgroundButtonType = currentButton.backgroundButtonType,
            defaultIndexButtonImage = currentButton.imageButtonIndex,
            defaultIndexButtonColor = currentButton.colorButtonIndex
        };
    }

    public static void SetBackgroundImage(string type)
    {
        // Starting from white clears the material and tint, so a previous color does not tint the
        // texture applied below.
        SetBackgroundColor(Color.white);
        if (!type.Contains("Image"))
        {
            MyDebug.LogWarning("Errore: non si può cambiare texture al canvas perché type non contiene la stringa 'Image'");
            return;
        }
            

        // "Image3" becomes "3" and parses to 3; if anything other than a number is left after
        // "Image" is removed, the parse fails and the method stops at white.
        string indexString = type.Replace("Image", "");

        if (!int.TryParse(indexString, out int indexValue))
        {
            MyDebug.LogWarning("Errore: non è possibile assegnare la texture al world canvas perché manca il numero nel type");
            return;
        }

        for (int i = 0; i < me.listCanvasBackGroundImage.Count; ++i)
        {
            Image canvas = me.listCanvasBackGroundImage[i];
            // Every Image gets the same backgroundMaterial, so the mainTexture set below is shared
            // by all of them; the sprite is cleared so the material texture is what shows.
            canvas.material = me.backgroundMaterial;
            if (canvas.sprite != null)
            {
                canvas.sprite = null;
            }

            // Impostare la Material Texture se l'indice è valido
            if (indexValue >= 0 && indexValue < me.uIAppearanceDataSO.canvasTextures.Count)
            {
                // An index outside canvasTextures leaves the material with whatever texture it
                // already had.
                if (canvas.material.mainTexture != me.uIAppearanceDataSO.canvasTextures[indexValue])
                {
                    canvas.material.mainTexture = me.uIAppearanceDataSO.canvasTextures[indexValue];
                }
            }
        }
    }

    public static void SetBackgroundColor(Color color)
    {
        for (int i = 0; i < me.listCanvasBackGroundImage.Count; ++i)
        {
            Image canvas = me.listCanvasBackGroundImage[i];
            // Removing the material and using whiteSprite makes the tint show exactly as the given
            // color, since it multiplies a plain white sprite.
            if (canvas.material != null)
            {
                canvas.material = null;
            }
            if (canvas.sprite != me.whiteSprite)
            {
                canvas.sprite = me.whiteSprite;
            }
            canvas.color = color;
        }
    }

    public static void SetRandomCanvasType(string randomType)
    {
        if (randomType.Equals("RandomImage"))
        {
            // With an empty canvasTextures, Range(0, 0) gives 0 and "Image0" falls outside the
            // list, so only the white reset takes effect.
            int index = UnityEngine.Random.Range(0, me.uIAppearanceDataSO.canvasTextures.Count);
            randomType = "Image" + index.ToString();

            SetBackgroundImage(randomType);
        }
        else if (randomType.Equals("RandomColor"))
        {
            if (me.uIAppearanceDataSO.listOfColorsForRandomCanvas != null && me.uIAppearanceDataSO.listOfColorsForRandomCanvas.Count > 0)
            {
                int randomIndex = UnityEngine.Random.Range(0, me.uIAppearanceDataSO.listOfColorsForRandomCanvas.Count);
    
                Color selectedColor = me.uIAppearanceDataSO.listOfColorsForRandomCanvas[randomIndex];
    
                SetBackgroundColor(selectedColor); 
            }
            else
            {
                // A missing or empty color list falls back to white instead of indexing into it.
                MyDebug.LogWarning("La lista dei colori è vuota o non è assegnata nell'Inspector!");
                SetBackgroundColor(Color.white);
            }
        }
        else if (randomType.Equals("Random"))
        {
            // A value above 0.5 picks an image, otherwise a color; the recursive call then
            // resolves it through one of the branches above.
            float random = UnityEngine.Random.value;
            string randomChoice = random > 0.5f ? "RandomImage" : "RandomColor";
            SetRandomCanvasType(randomChoice);
        }
        else
            SetBackgroundColor(Color.white);
    }

    void CreateCanvasButtonsGraphicCustomization() 
    {

        // Both lists are rebuilt on every call, one button per configured color or texture; a null
        // scroll content leaves its list empty, and InitializeBySettingsSaved then returns for
        // that type.
        listOfColorButtons = new List<ColorImageBackgroundButton>();
        if (backgroundColorScrollViewContent != null)
        {
            // Creiamo i bottoni colorati basandoci sui dati 
            for (int i = 0; i < uIAppearanceDataSO.listOfColorsForRandomCanvas.Count; ++i)
            {
                GameObject buttonObj = Instantiate(colorImageButtonPrefab, backgroundColorScrollViewContent);
                ColorImageBackgroundButton button = buttonObj.GetComponent<ColorImageBackgroundButton>();

                button.backgroundButtonType = BackgroundButtonType.Color;

                Color color = uIAppearanceDataSO.listOfColorsForRandomCanvas[i];
                button.image.color = color;
                button.backgroundColor = color;
                button.colorButtonIndex = i;

                if (!listOfColorButtons.Contains(button))
                {
                    listOfColorButtons.Add(button);
                }
            }
            
        }
        
        listOfImageButtons = new List<ColorImageBackgroundButton>();
        if (backgroundImageScrollViewContent != null)
        {
            for (int i = 0; i < uIAppearanceDataSO.canvasTextures.Count; ++i)
            {
                GameObject buttonObj = Instantiate(colorImageButtonPrefab, backgroundImageScrollViewContent);
                ColorImageBackgroundButton button = buttonObj.GetComponent<ColorImageBackgroundButton>();

                button.backgroundButtonType = BackgroundButtonType.Image;
                button.imageType = "Image" + i.ToString();

                // Each image button gets its own copy of backgroundMaterial holding texture i, so
                // every button previews its own texture, while the canvas Images share the single
                // original material.
                button.image.sprite = null;

                // Creiamo un nuovo materiale
                //    e assegniamo come sorgente il materiale di background
                Material backgroundMaterialForButton = new Material(me.backgroundMaterial);

                // Applichiamo al materiale la texture corretta
                backgroundMaterialForButton.mainTexture = me.uIAppearanceDataSO.canvasTextures[i];

                // Associamo il materiale al bottone
                button.image.material = backgroundMaterialForButton;
                button.imageButtonIndex = i;

                if (!listOfImageButtons.Contains(button))
                {
                    listOfImageButtons.Add(button);
                }
            }
        }
    }

    public static void HandleDefaultVbookCanvasBackground()
    {
        // The default background is whatever the listeners on handleVbookCanvasBackgroundMethod
        // apply, invoked on the instance stored in Awake.
        me.handleVbookCanvasBackgroundMethod.Invoke();
    }
}
