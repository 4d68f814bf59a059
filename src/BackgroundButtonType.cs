/*
 * Ways a button background can be set: Auto, Image or Color.
 */
using UnityEngine;
using UnityEngine.UI;


[System.Serializable]
public enum BackgroundButtonType
{
    Auto,
    Image,
    Color
}
