/*
 * Muffles a group of audio sources while a hinge is locked at one chosen end, by lowering each
 * source's low-pass cutoff and scaling its volume, and restores them when that end unlocks. Awake
 * finds or adds one AudioLowPassFilter per source and stores it at the same index, which every
 * later call relies on. Start applies the state matching the hinge's initial lock. While the
 * component is enabled, it listens to the hinge's four lock events, and each handler acts only
 * when its end matches lockState.
 */
using UnityEngine;


namespace LanlaLin.Audio
{
    public class DoorAudioOcclusion : MonoBehaviour
    {
        [SerializeField]
        private GrabbableHinge grabbableHinge;

        [SerializeField]
		private AudioSourceHelper[] doorLorvevelAudioSourceArray;

        /// <summary>
        /// Parallel to doorLorvevelAudioSourceArray: entry i filters source i.
        /// </summary>
        private AudioLowPassFilter[] lowPassFilterArray;

        /// <summary>
        /// Selects which hinge end counts as closed; events for the other end are ignored.
        /// </summary>
        [SerializeField]
        private DoorAudioOcclusion.LockState lockState;

        /// <summary>
        /// Applied while occluded; with the defaults, each source is cut off at 3000 Hz and played
        /// at 0.4 volume scale.
        /// </summary>
        [SerializeField]
        private float lowPassCutOffFrequency = 3000;

        [SerializeField]
        private float volumeAfterCutOff = 0.4f;
 

        private void Awake()
        {
            // Awake runs before OnEnable and Start, so the filters exist before any lock event or
            // initial occlusion touches them.
            lowPassFilterArray = new AudioLowPassFilter[doorLorvevelAudioSourceArray.Length];
            for (int i = 0; i < doorLorvevelAudioSourceArray.Length; i++)
            {
                lowPassFilterArray[i] = doorLorvevelAudioSourceArray[i].GetComponent<AudioLowPassFilter>();

                // Add the low pass filter if it does not already exist
                if (lowPassFilterArray[i] == null)
                {
                    lowPassFilterArray[i] = doorLorvevelAudioSourceArray[i].gameObject.AddComponent<AudioLowPassFilter>();
                }
            }
        }

        private void Start()
        {
            InitializeOcclusion();
        }

        private void OnEnable()
        {
            // OnDisable removes these same handlers, so a disabled door stops reacting and a
            // re-enabled one does not subscribe twice.
            grabbableHinge.OnLowerLocked += LowerLock;
            grabbableHinge.OnLowerUnlocked += LowerUnlock;
            grabbableHinge.OnUpperLocked += UpperLock;
            grabbableHinge.OnUpperUnlocked += UpperUnlock;
        }

        private void OnDisable()
        {
            grabbableHinge.OnLowerLocked -= LowerLock;
            grabbableHinge.OnLowerUnlocked -= LowerUnlock;
            grabbableHinge.OnUpperLocked -= UpperLock;
            grabbableHinge.OnUpperUnlocked -= UpperUnlock;
        }

        private void LowerLock(GrabbableHinge hinge, bool isInitial)
        {

            if (lockState == LockState.LowerLock)
            {
                OccludeAllAudioSources();
            }

        }


        private void LowerUnlock(GrabbableHinge hinge)
        {
            if (lockState == LockState.LowerLock)
            {
                 UnOccludeAllAudioSources();
            }
        }


        private void UpperLock(GrabbableHinge arg1, bool arg2)
        {
            if (lockState == LockState.UpperLock)
            {
                OccludeAllAudioSources();
            }
        }


        private void UpperUnlock(GrabbableHinge obj)
        {
            if (lockState == LockState.UpperLock)
            {
                UnOccludeAllAudioSources();
            }
        }



        /// <summary>
        /// Sets the starting state from InitialLock instead of waiting for an event; if the
        /// selected end is not the initial lock, the sources are explicitly restored, overriding
        /// whatever filter settings they started with.
        /// </summary>
        private void InitializeOcclusion()
        {
            if (lockState == LockState.LowerLock)
            {
                if (grabbableHinge.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Lower)
                {
                    OccludeAllAudioSources();
                }
                else
                {
                    UnOccludeAllAudioSources();
                }
            }

            if (lockState == LockState.UpperLock)
            {
                if (grabbableHinge.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Upper)
                {
                    OccludeAllAudioSources();
                }
                else
                {
                    UnOccludeAllAudioSources();
                }
            }
        }




        private void OccludeAllAudioSources()
        {
            if(doorLorvevelAudioSourceArray != null)
            {
                for(int i = 0;i < doorLorvevelAudioSourceArray.Length; i++)
                {
                    lowPassFilterArray[i].cutoffFrequency = lowPassCutOffFrequency;
                    doorLorvevelAudioSourceArray[i].VolumeScale = volumeAfterCutOff;
                }
            }
        }



        private void UnOccludeAllAudioSources()
        {
            if (doorLorvevelAudioSourceArray != null)
            {
                for (int i = 0; i < doorLorvevelAudioSourceArray.Length; i++)
                {
                    // 22000 Hz passes nearly the whole audible range, which effectively removes
                    // the filtering, and volume scale 1 restores full level.
                    lowPassFilterArray[i].cutoffFrequency = 22000;
                    doorLorvevelAudioSourceArray[i].VolumeScale = 1;
                }
            }    
        }











        private enum LockState
        {
            UpperLock,
            LowerLock
        }



    }
}
