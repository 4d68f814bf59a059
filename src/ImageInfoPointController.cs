/*
 * Plain data holder for a quad renderer, header text, dimming mask and a stored initial scale.
 */
using TMPro;
using UnityEngine;

public class ImageInfoPointController : MonoBehaviour
{
    public Renderer quadRenderer;
    public TMP_Text headerText;
    public DimmingMask dimmingMask;

    [HideInInspector] public Vector3 initialScale;
}
