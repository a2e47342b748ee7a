using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Mixes the haptic patterns of one hand: each frame the strongest active pulse is sent to the
    // tracked controller, finished patterns are dropped (permanent ones are kept), and the
    // controller is cleared when nothing plays.
    public class HapticsController : MonoBehaviour
    {
        private readonly List<HapticInfoObject> haptics = new List<HapticInfoObject>();
        private TrackedController trackedController;
        private bool isPulsing;

        // The tracked controller the pulses go to.
        public void Init(TrackedController trackedController)
        {
            this.trackedController = trackedController;
        }

        public void AddNewHaptic(HapticInfoObject haptic)
        {
            if (!haptics.Contains(haptic))
            {
                haptics.Add(haptic);
            }
        }

        public void RemoveHaptic(HapticInfoObject haptic)
        {
            haptics.Remove(haptic);
        }

        public bool ContainHaptic(HapticInfoObject haptic)
        {
            return haptics.Contains(haptic);
        }

        public void BeginBasicHaptic(float pulseRate, float length)
        {
            AddNewHaptic(new HapticInfoObject(pulseRate, length));
        }

        // Plays until the caller removes the returned pattern.
        public HapticInfoObject BeginBasicHapticNoLength(float pulseRate)
        {
            HapticInfoObject haptic = new HapticInfoObject(pulseRate);
            AddNewHaptic(haptic);
            return haptic;
        }

        private void Update()
        {
            float pulse = 0f;
            for (int i = haptics.Count - 1; i >= 0; i--)
            {
                HapticInfoObject haptic = haptics[i];
                if (haptic.IsActive)
                {
                    pulse = Mathf.Max(pulse, haptic.PulseRateMicroSec);
                    haptic.Advance(Time.deltaTime);
                }
                if (!haptic.IsActive && !haptic.IsPermanent)
                {
                    haptics.RemoveAt(i);
                }
            }

            if (trackedController == null || !trackedController.IsControllerReady())
            {
                return;
            }
            if (pulse > 0f)
            {
                trackedController.TriggerHapticPulse(pulse);
                isPulsing = true;
            }
            else if (isPulsing)
            {
                trackedController.ClearHaptics();
                isPulsing = false;
            }
        }
    }
}
