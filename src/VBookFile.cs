/*
 * Declares a settings interface and the enums that key graphic, audio and text settings;
 * implementers receive a value name with either a float or a string.
 */
using System;
using UnityEngine;


public interface ISettingsValues
{
    // valueIndex serve per chi ha all'interno più valori da leggere
    void SetValue(int index, string valueName, float newValue);
    /// <summary>
    /// String counterpart of the float overload, addressed by an index and a value name in the same
    /// way.
    /// </summary>
    void SetValue(int valueIndex, string valueName, string newValue);
}


[System.Serializable]
public enum TypeOfGraphicSettings
{
    CanvasBackgroundDimming,
    Dimming360,
    DimmingImage,
    DimmingVideo,
    DimmingFullScene
}

[System.Serializable]
public enum TypeOfAudio
{
    Music = 0,
    Audiobook = 1
}

[System.Serializable]
public enum TypeOfAudioSettings
{
    AudioBook,
    Music,
    Video
}

[System.Serializable]
public enum TypeOfDropDownVbookTextSettings
{
    FontType,
    FontColor
}

[System.Serializable]
public enum TypeOfUiElementVbookTextSettings
{
    DropDown,
    FloatminMax
}
