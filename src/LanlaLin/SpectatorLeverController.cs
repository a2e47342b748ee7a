/*
 * Keeps a grabbable hinge lever in step with spectating mode: the upper lock means not spectating
 * and the lower lock means spectating. Shortly after enabling, it unlocks the hinge and locks it
 * at the end that matches the current mode. It then listens for the lever reaching either end and
 * for mode changes made elsewhere. Lever moves call SetSpectating. Outside mode changes make any
 * holding hand let go and relock the lever to the matching end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    public class SpectatorLeverController : MonoBehaviour
    {
        [SerializeField]
        private GrabbableHinge spectatorHinge = null;
    
        private void OnEnable()
        {
            StartCoroutine(DelayedEnable());
        }

        private IEnumerator DelayedEnable()
        {
            // Setup runs 0.1 seconds after enabling, not inside OnEnable itself.
            yield return new WaitForSeconds(0.1f);

            // A missing interface controller is treated the same as not spectating, so the lever
            // starts at its upper end.
            if (LanlaLinStorage.no_instantiate_instance.SpectatorInterfaceController == null || !LanlaLinStorage.no_instantiate_instance.SpectatorInterfaceController.IsSpectating) {
                spectatorHinge.Unlock(true, false);
                spectatorHinge.LockUpper(false, true);
            } else {
                spectatorHinge.Unlock(true, false);
                spectatorHinge.LockLower(false, true);
            }
            // The handlers are added after the starting lock and also skip locks flagged as
            // initial, so setting the start position never calls SetSpectating.
            spectatorHinge.OnUpperLocked += SpectatorSlider_UpperLocked;
            spectatorHinge.OnLowerLocked += SpectatorSlider_LowerLocked;
            
            if (LanlaLinStorage.Instance.SpectatorInterfaceController != null)
            {
                LanlaLinStorage.Instance.SpectatorInterfaceController.OnSpectatingChanged += StreamerModeEnabledStateChanged;
            }
        }

        private void OnDisable()
        {
            // Removing handlers that were never added is harmless for C# events, so disabling
            // before the delayed setup runs is fine.
            spectatorHinge.OnUpperLocked -= SpectatorSlider_UpperLocked;
            spectatorHinge.OnLowerLocked -= SpectatorSlider_LowerLocked;

            if (LanlaLinStorage.no_instantiate_instance != null && LanlaLinStorage.no_instantiate_instance.SpectatorInterfaceController != null)
            {
                LanlaLinStorage.no_instantiate_instance.SpectatorInterfaceController.OnSpectatingChanged -= StreamerModeEnabledStateChanged;
            }
        }

        private void StreamerModeEnabledStateChanged(bool state)
        {
            // The holding hand is made to let go before the hinge is unlocked and moved to the new
            // end.
            if (spectatorHinge.Grabbable.IsCurrInHand && spectatorHinge.Grabbable.CurrInteractableHand != null)
                spectatorHinge.Grabbable.CurrInteractableHand.TryRelease(true, true);

            spectatorHinge.Unlock(false, true);

            // true means spectating, which maps to the lower end. false maps to the upper end.
            if (state)
            {
                spectatorHinge.LockLower();
            }
            else
            {
                spectatorHinge.LockUpper();
            }
        }

        private void SpectatorSlider_UpperLocked(GrabbableHinge slider, bool isInitial)
        {
            // Initial locks only reflect existing state, so they must not change the mode.
            if (isInitial) return;
            SetSpectating(false);
        }

        private void SpectatorSlider_LowerLocked(GrabbableHinge slider, bool isInitial)
        {
            if (isInitial) return;
            SetSpectating(true);
        }

        /// <summary>
        /// Called when the lever reaches an end. It returns without logging if storage is absent,
        /// and logs an error if only the interface controller is missing.
        /// </summary>
        public void SetSpectating(bool isSpectating)
        {
            if (LanlaLinStorage.no_instantiate_instance == null)
                return;

            if (LanlaLinStorage.Instance.SpectatorInterfaceController == null)
            {
                Debug.LogError("The spectator interface controller does not exist. Can't change spectator mode.");
                return;
            }

            LanlaLinStorage.Instance.SpectatorInterfaceController.SetSpectating(isSpectating, false);
        }
    }
}
