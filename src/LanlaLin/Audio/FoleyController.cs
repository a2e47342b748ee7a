using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace LanlaLin.Audio
{
    /// <summary>
    /// Plays audio events at set frames after an animation starts. When a playspace animator is
    /// assigned, the event set is chosen by room size.
    /// </summary>
    public class FoleyController : MonoBehaviour
    {
        [SerializeField]
        private PlayspaceDependentFoley[] playSpaceDependentFoleyAnimation;

        [SerializeField]
        private PlayspaceDependentAnimator optionalPlaySpaceDependentAnimator;

        [SerializeField]
        private FoleyAnimationTrigger[] foleyAnimationArray;

        [SerializeField]
        private FoleyPositionList[] foleyPositionList;

        [SerializeField]
        private float animationFrameRate = 90f;



        private Dictionary<string, PlayspaceDependentFoley> playspaceDependentFoleyDictionary;
        private Dictionary<string, FoleyAnimationTrigger> foleyDictionary; //Animation name in string form, then foleyAnimation Object
        private Dictionary<FoleyPosition, FoleyPositionList> positionDictionary; 

        private FoleyAnimationTrigger thisAnimationTrigger;

        private bool isFinishedIniting;

        void Awake()
        {
            // The body of Init runs up to its yield during Awake, so the dictionaries are filled
            // before the first frame.
            StartCoroutine(Init()); //Begin Coroutine Thread At Awake
        }

        IEnumerator Init()
        {
            // If there are playspace dependent animators, loop through them to create a dictionary (animatioName, AnimationTrigger) for fast access of the animation objects
            playspaceDependentFoleyDictionary = new Dictionary<string, PlayspaceDependentFoley>();
            for(int i = 0; i < playSpaceDependentFoleyAnimation.Length; i++)
            {
                // Assigning through the indexer means a later entry with the same name replaces an
                // earlier one instead of throwing.
                playspaceDependentFoleyDictionary[playSpaceDependentFoleyAnimation[i].GetAnimationName()] = playSpaceDependentFoleyAnimation[i];
            }

            // Normal FoleyAnimations get set into this dictionary (animationName, AnimationTrigger) then left alone
            foleyDictionary = new Dictionary<string, FoleyAnimationTrigger>();
            for (int i = 0; i < foleyAnimationArray.Length; i++)
            {
                foleyDictionary[foleyAnimationArray[i].GetAnimationName()] = foleyAnimationArray[i];
            }

            // Then set transform and audiosourceHelper positions into a the foleyPosition dictionary.
            positionDictionary = new Dictionary<FoleyPosition, FoleyPositionList>();
            for (int i = 0; i < foleyPositionList.Length; i++)
            {
                // Each FoleyPosition maps to one entry. A duplicate keeps the last one in the
                // list.
                positionDictionary[foleyPositionList[i].foleyPosition] = foleyPositionList[i];
            }

            // PlayAnimationRoutine waits on this flag before looking anything up.
            isFinishedIniting = true;
            yield return null;
        }


        /// <summary>
        /// Each call cancels the pending event coroutines from the previous call, so their delayed
        /// sounds never play.
        /// </summary>
        public void PlayFoleyForAnimation(string animationName)
        {
            StartCoroutine(PlayAnimationRoutine(animationName));
        }

        /// <summary>
        /// A playspace-dependent entry takes priority over a plain one with the same name. Room
        /// variants are chosen by exact comparison with 3, 2.5 and 2.
        /// </summary>
        IEnumerator PlayAnimationRoutine(string animationName)
        {
            // If this object is still initing, it'll loop until it's done to make sure everything is initiated properly before it can play.
            while (!isFinishedIniting)
            {
                yield return null;
            }

            // Stop any foley events that are still running
            StopAllCoroutines();

            // Set the initial animation trigger to null;
            thisAnimationTrigger = null;


            // If there's playspace dependent animators set up, and the dictionary contains the animationName
            if (optionalPlaySpaceDependentAnimator != null && playspaceDependentFoleyDictionary.ContainsKey(animationName))
            {
                // if the playspaceAnimator is set to large
                if (optionalPlaySpaceDependentAnimator.PlayspaceSizeToUse == 3f)
                {
                    // set animationTrigger to the large foleyTrigger
                    thisAnimationTrigger = playspaceDependentFoleyDictionary[animationName].largeRoomFoleyAnimation;
                }
                // else if the playspaceAnimator is set to medium
                else if(optionalPlaySpaceDependentAnimator.PlayspaceSizeToUse == 2.5f)
                {
                    // set animationTrigger to the medium foleyTrigger
                    thisAnimationTrigger = playspaceDependentFoleyDictionary[animationName].mediumRoomFoleyAnimation;
                }
                // else if the playspaceAnimator is set to small
                else if(optionalPlaySpaceDependentAnimator.PlayspaceSizeToUse == 2)
                {
                    // set animationTrigger to the small foleyTrigger
                    thisAnimationTrigger = playspaceDependentFoleyDictionary[animationName].smallRoomFoleyAnimation;
                }


                // loop through each foleyEvent
                for (int currentEvent = 0; currentEvent < thisAnimationTrigger.audioEvents.Length; currentEvent++)
                {
                    // Each event gets its own coroutine, so all delays count from the same start.
                    StartCoroutine(PlayEventTrigger(thisAnimationTrigger.audioEvents[currentEvent]));
                }
            }
            // else if the dictionary contains the animationName
            else if (foleyDictionary.ContainsKey(animationName))
            {
                // set animationTrigger to the trigger for this animationName
                thisAnimationTrigger = foleyDictionary[animationName];

                // loop through each foleyEvent
                for (int currentEvent = 0; currentEvent < thisAnimationTrigger.audioEvents.Length; currentEvent++)
                {
                    StartCoroutine(PlayEventTrigger(thisAnimationTrigger.audioEvents[currentEvent]));
                }
            }
        }


        private IEnumerator PlayEventTrigger(AudioEvent audioEvent)
        {
            // animationFrameRate must be positive. For example, frame 45 at the default 90 fps
            // waits 0.5 s.
            float timeToWait = audioEvent.frameTrigger / animationFrameRate;
            // Frame 0 or lower plays at once, without waiting a frame.
            if (timeToWait > 0)
            {
                yield return new WaitForSeconds(timeToWait);
            }

            // If this position actually exists in the dictionary, then grab it, cause we're going to need it to exist the foley location or the audiohelper
            FoleyPositionList thisFoleyPos = positionDictionary[audioEvent.positionTrigger];

            // if this object has a transform then play the audioclip on the transform as a stationary object
            if (thisFoleyPos.transformPosition != null)
            {
                // If you've assigned an audiohelper and want it to play sounds on the list with that pre-set
                if (audioEvent.OptionalAudioPreset != null)
                {
                    // take this transform then add the audiohelper onto the object instead of making an entirely new one.
                    AudioManager.Instance.Play(audioEvent.audioClipEvent, audioEvent.OptionalAudioPreset, thisFoleyPos.transformPosition, 1.0f, 1.0f);
                }
                else
                {
                    // else just play the sound off the audiomanager.
                    AudioManager.Instance.Play(audioEvent.audioClipEvent, thisFoleyPos.transformPosition, 1.0f, 1.0f);
                }

                



            }
            // else if this object has a premade audioHelper and you want it to loop it. This will have to enabled and disabled with each sound-call like a door handle
            else if (thisFoleyPos.audioSourceHelper != null)
            {
                //send the audioclip to the audioSourceForLocalAudio.Play()
                thisFoleyPos.audioSourceHelper.Loop = false;
                // Looping is turned off so a reused source plays the clip once.
                thisFoleyPos.audioSourceHelper.Play(audioEvent.audioClipEvent);
            }
            else
            {
                // Reached only when the position entry has neither a transform nor a source. Every
                // positionTrigger must have an entry in foleyPositionList, or the lookup above
                // throws KeyNotFoundException.
                Debug.Log("Missing position on animation foley sound for object name:" + transform.name);
            }
        }


        #region helper classes

        /// <summary>
        /// Set transformPosition to play at a fixed point, or audioSourceHelper to reuse a source
        /// already placed in the scene. The transform wins if both are set.
        /// </summary>
        [System.Serializable]
        private class FoleyPositionList
        {
            public FoleyPosition foleyPosition;

            public Transform transformPosition;

            public AudioSourceHelper audioSourceHelper;

        }

        #endregion
    }
}
