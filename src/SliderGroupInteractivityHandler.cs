/*
 * Makes a group of sliders interactable only while one control slider is above
 * nonInteractableValue. The first registered slider whose event matches controlEvent becomes the
 * control. Every other slider is added to the list and, if the control already exists, set at
 * registration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SliderGroupInteractivityHandler : MonoBehaviour
{
    public GameEvent controlEvent; 

    [SerializeField] float nonInteractableValue;

    private List<Slider> relatedSliders = new List<Slider>();
    private Slider controlSlider;


    public void RegisterSlider(Slider slider, GameEvent sliderEvent)
    {

        // A slider registered before the control gets no state until the control's value changes.
        if (controlSlider == null && sliderEvent == controlEvent)
        {
            controlSlider = slider;
            controlSlider.onValueChanged.AddListener(OnControlValueChanged);
        }
        else
        {
            relatedSliders.Add(slider);

            if (controlSlider != null)
            {
                slider.interactable = controlSlider.value > nonInteractableValue;
            }
        }
    }

    private void OnControlValueChanged(float value)
    {
        bool interactable = value > nonInteractableValue;

        foreach (Slider slider in relatedSliders)
        {
            slider.interactable = interactable;
        }
    }
}
