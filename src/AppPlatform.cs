/*
 * Platforms the app targets; isPC is 0, isMobile 1 and isVr 2.
 */
using UnityEngine;


[System.Serializable]
public enum AppPlatform
{
    isPC = 0,
    isMobile,
    isVr,
}
