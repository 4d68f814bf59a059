/*
 * Switches player locomotion and rotation input on and off through a shared PlayerInputManagerSO
 * and keeps the button sprite in step. Each method picks the regular or the alternative action set
 * according to isAlternativeInputPresetActive. ToggleMovement checks whether the active locomotion
 * map is enabled to choose a direction. ListenStateMovement also locks or unlocks the button
 * itself.
 */
using Priralio.LocalPlayerMovement;
using UnityEngine;
using UnityEngine.UI;

public class ToggleMovementButton : MonoBehaviour
{
    [SerializeField]
    private PlayerInputManagerSO inputManager;
    [SerializeField]
    private Sprite moveOnSprite;
    [SerializeField]
    private Sprite moveOffSprite;

    private Image buttonImage;
    private Button moveButton;
    /// <summary>
    /// Both components are fetched here, so the methods below need Start to have run.
    /// </summary>
    private void Start()
    {
        buttonImage = GetComponent<Image>();
        moveButton = GetComponent<Button>();
    }

    public void ToggleMovement()
    {
        //Movement saranno disabilitati in modo molto aggressivo da altri movimenti.
        //uso il bool per verificare se il movimento e attivo, e se lo è disattivarlo e viceversa
        if ((!inputManager.isAlternativeInputPresetActive && !inputManager.inputActions.PlayerLocomotion.enabled)
        || (inputManager.isAlternativeInputPresetActive && !inputManager.inputActions.PlayerLocomotion1.enabled))
        {
            MovementOn();
        }
        else
        {
            MovementOff();
        }
    }

    public void MovementOff()
    {
        if (inputManager.isAlternativeInputPresetActive)
        {
            inputManager.DisablePlayerLocomotion1Actions();
        }
        else
        {
            inputManager.DisablePlayerLocomotionActions();
        }
        // While movement is off the button shows moveOnSprite, and it shows moveOffSprite while
        // movement is on.
        buttonImage.sprite = moveOnSprite;
    }

    public void MovementOn()
    {
        if (inputManager.isAlternativeInputPresetActive)
        {
            inputManager.EnablePlayerLocomotion1Actions();
        }
        else
        {
            inputManager.EnablePlayerLocomotionActions();
        }
        buttonImage.sprite = moveOffSprite;
    }

    /// <summary>
    /// Besides switching movement, this makes the button clickable only when active is true, so the
    /// user cannot turn movement back on while it is disallowed.
    /// </summary>
    public void ListenStateMovement(bool active)
    {
        if (active)
        {
            MovementOn();
            moveButton.interactable = true;
        }
        else
        {
            MovementOff();
            moveButton.interactable = false;
        }
    }

    public void RotationOn()
    {
        if (!inputManager.isAlternativeInputPresetActive)
        {
            inputManager.EnablePlayerRotationActions();
        }
        else
        {
            inputManager.EnablePlayerRotation1Actions();
        }
    }

    public void RotationOff()
    {
        if (!inputManager.isAlternativeInputPresetActive)
        {
            inputManager.DisablePlayerRotationActions();
        }
        else
        {
            inputManager.DisablePlayerRotation1Actions();
        }
    }
}
