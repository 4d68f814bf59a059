/*
 * Asset holding settings defaults: a file name per platform, the save messages, scroll
 * sensitivity, video volume, and dimming values for images and videos, each changed through a
 * plain setter.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Settings", fileName = "SettingsSO")]
public class SettingsSO : ScriptableObject
{

    public string settingsFileNamePC = "settingsPC.json";
    public string settingsFileNameMobile = "settingsMobile.json";
    public string settingsFileNameVr = "settingsVr.json";

    /// <summary>
    /// VbookTextSettings checks whether the save result text contains this sentence to pick the
    /// success or error log color, so editing it changes that match.
    /// </summary>
    public string fixedSentenceForSuccessSaving = "Settings saved successfully.";
    public string fixedSentenceForErrorSaving = "Error while saving settings: ";

    public float scrollSensitivity = 3f;

    public float videoVolume = 1f;
    public float imageDimmingColor = 150f;
    public float imageDimmingBrightness = 150f;
    public float videoDimmingColor = 150f;
    public float videoDimmingBrightness = 150f;

    public float imageDimmingAlpha;
    public float videoDimmingAlpha;


    /// <summary>
    /// These setters assign the value as given, with no clamping or range check.
    /// </summary>
    public void SetVideoVolume(float volume)
    {
        videoVolume = volume;
    }

    public void SetImageDimmingAlpha(float alpha)
    {
        imageDimmingAlpha = alpha;
    }
    public void SetImageDimmingColor(float color)
    {
        imageDimmingColor = color;
    }

    public void SetImageDimmingBrightness(float brightness)
    {
        imageDimmingBrightness = brightness;
    }

    public void SetVideoDimmingAlpha(float alpha)
    {
        videoDimmingAlpha = alpha;
    } 

    public void SetVideoDimmingColor(float color)
    {
        videoDimmingColor = color;
    }

    public void SetVideoDimmingBrightness(float brightness)
    {
        videoDimmingBrightness = brightness;
    }
}
