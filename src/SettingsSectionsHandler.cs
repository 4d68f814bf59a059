/*
 * Runs an accordion of settings sections in which opening a section closes the one opened before
 * it. Start closes every section and gives each button a reference back to this handler.
 * SetActiveSection toggles the clicked section and starts coroutines. These briefly switch on the
 * ContentSizeFitters of the main content and of the section, one frame at a time, then switch them
 * off. A layout rebuild of the main content is forced at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsSectionsHandler : MonoBehaviour
{
    public RectTransform mainContent; // Riferimento al panel Content
    public List<SettingsSectionButton> listOfSettingSectionButtons;
    private SettingsSectionButton currentActiveButton;

    private ContentSizeFitter mainFitter;
    /// <summary>
    /// Maps each section object to every ContentSizeFitter beneath it, inactive ones included. A
    /// section is added the first time it is opened.
    /// </summary>
    private Dictionary<GameObject, List<ContentSizeFitter>> fittersCache = new();
    private void Start()
    {
        mainFitter = mainContent.GetComponent<ContentSizeFitter>();

        foreach (var section in listOfSettingSectionButtons)
        {
            // Disattiva tutte le sezioni inizialmente
            if (section.sectionSettingsToEnable.activeSelf)
            {
                section.sectionSettingsToEnable.SetActive(false);
            }
            section.settingsSectionHandler = this;
        }
    }

    public void CacheContentSizeFitters(GameObject section)
    {
        if (!fittersCache.ContainsKey(section))
        {
            fittersCache[section] = new List<ContentSizeFitter>(
                section.GetComponentsInChildren<ContentSizeFitter>(true)
            );
        }
    }

    public void SetActiveSection(SettingsSectionButton newActiveButton)
    {
        // True when the clicked section is closed (open it), false when it is already open (close
        // it).
        bool newstate = !newActiveButton.sectionSettingsToEnable.activeSelf;

        // Disattiva la sezione precedente
        if (currentActiveButton != null && newstate)
        {
            currentActiveButton.sectionSettingsToEnable.SetActive(false);
            currentActiveButton.ArrowDown(true);
        }

        // Only opening changes the current button; when closing, the block below acts on
        // currentActiveButton as it stands.
        if (newstate == true)
        {
            currentActiveButton = newActiveButton;
            CacheContentSizeFitters(newActiveButton.sectionSettingsToEnable);
        }


        // Attiva la nuova sezione
        if (currentActiveButton != null)
        {
            currentActiveButton.sectionSettingsToEnable.SetActive(newstate);
            currentActiveButton.ArrowDown(!newstate);
            StopAllCoroutines();//Stop previus coroutine, for when the player press a button a few time.
            StartCoroutine(HandleContentSizeFitters(currentActiveButton.sectionSettingsToEnable, newstate));
        }
        // Runs on every click, even when no section has been opened yet.
        StartCoroutine(ForceRebuildMainLayout());
    }

    private IEnumerator HandleContentSizeFitters(GameObject section, bool enable)
    {
        // Sections missing from the cache are skipped, so closing a section that was never opened
        // through this handler changes no fitters.
        if (fittersCache.TryGetValue(section, out var fitters))
        {
            //  1) Attiva il MainContent ContentSizeFitter
            if (mainFitter != null)
            {
                mainFitter.enabled = true;
                yield return null;
            }
            // When closing, only the main fitter is switched on and then off, one frame each.
            if (enable)
            {
                //  2) Attiva i fitter interni uno per frame
                foreach (var fitter in fitters)
                {
                    fitter.enabled = true;
                    yield return null;
                }

                //  3) Disattiva i fitter interni
                foreach (var fitter in fitters)
                {
                    fitter.enabled = false;
                }
            }
            if (mainFitter != null)
            {
                //  4) Disattiva il MainContent ContentSizeFitter
                mainFitter.enabled = false;
                yield return null;
            }
        }
    }
    private IEnumerator ForceRebuildMainLayout()
    {
        // Waits until the end of the current frame, after the section's active state has changed,
        // before rebuilding.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(mainContent);
    }
}
