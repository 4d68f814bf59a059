using System.Collections;
using UnityEngine;

namespace Priralio.LocalPlayerMovement
{
    /// <summary>
    /// The player's body. After a reposition its movement is held back for a short time: the locomotion
    /// map of the active preset is switched off and, if it was on, switched on again afterwards.
    /// </summary>
    public class PlayerMovement : MonoBehaviour
    {
        [SerializeField] private PlayerInputManagerSO playerInputManagerSO;
        [SerializeField] private float movementDelayAfterReposition = 0.5f;

        private Coroutine delayCoroutine;
        private bool wasMovementEnabled;

        public void DelayPlayerMovement()
        {
            // A second call while waiting restarts the wait but keeps the state found by the first.
            if (delayCoroutine != null)
            {
                StopCoroutine(delayCoroutine);
            }
            else
            {
                wasMovementEnabled = ActiveLocomotionEnabled();
            }

            delayCoroutine = StartCoroutine(DelayMovement());
        }

        private bool ActiveLocomotionEnabled()
        {
            return playerInputManagerSO.isAlternativeInputPresetActive
                ? playerInputManagerSO.inputActions.PlayerLocomotion1.enabled
                : playerInputManagerSO.inputActions.PlayerLocomotion.enabled;
        }

        private IEnumerator DelayMovement()
        {
            SetActiveLocomotion(false);
            yield return new WaitForSeconds(movementDelayAfterReposition);
            if (wasMovementEnabled)
            {
                SetActiveLocomotion(true);
            }
            delayCoroutine = null;
        }

        private void SetActiveLocomotion(bool enable)
        {
            if (playerInputManagerSO.isAlternativeInputPresetActive)
            {
                if (enable) playerInputManagerSO.EnablePlayerLocomotion1Actions();
                else playerInputManagerSO.DisablePlayerLocomotion1Actions();
            }
            else
            {
                if (enable) playerInputManagerSO.EnablePlayerLocomotionActions();
                else playerInputManagerSO.DisablePlayerLocomotionActions();
            }
        }
    }
}
