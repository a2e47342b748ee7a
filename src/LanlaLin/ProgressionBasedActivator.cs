/*
 * Two components that switch a GameObject on or off from the stage reached in ProgressionManager.
 * Each checks once in Awake, then subscribes to OnProgressionIndexChanged, and in OnDestroy
 * unsubscribes through ProgressionManager.no_instantiate_instance only when that is non-null.
 * EnableObjectBasedOnProgression only ever enables its object on later changes.
 * ProgressionBasedActivator re-evaluates one of six conditions over a list of stages on each
 * change and sets the target to match.
 */
using UnityEngine;

namespace LanlaLin
{
    public class EnableObjectBasedOnProgression : MonoBehaviour
    {
        private void Awake()
        {
            if (ProgressionManager.Instance.IsAtOrPastStage(progressionStage))
            {
                objectToEnable.SetActive(true);
            }
            else if (disableObjectIfNotProgressedFarEnough)
            {
                // Disabling happens only here in Awake; later stage changes never turn the object
                // off again.
                objectToEnable.SetActive(false);
            }
            // Subscribing after the initial check means the handler only reacts to later changes.
            ProgressionManager.Instance.OnProgressionIndexChanged += OnProgressionIndexChanged;
        }

        private void OnDestroy()
        {
            if (ProgressionManager.no_instantiate_instance != null)
            {
                ProgressionManager.no_instantiate_instance.OnProgressionIndexChanged -= OnProgressionIndexChanged;
            }
        }

        private void OnProgressionIndexChanged(int obj)
        {
            if (ProgressionManager.Instance.IsAtOrPastStage(progressionStage) && objectToEnable != null)
            {
                objectToEnable.SetActive(true);
            }
        }

        [SerializeField]
        private GameObject objectToEnable;

        [SerializeField]
        private ProgressionStageData progressionStage;

        [SerializeField]
        private bool disableObjectIfNotProgressedFarEnough;
    }

    public class ProgressionBasedActivator : MonoBehaviour
    {
        /// <summary>
        /// Conditions over referenceProgressionStages: At and NotAt test whether any stage is
        /// current, and the rest test every stage. With stages A and B, After is true only once the
        /// player is past both.
        /// </summary>
        public enum Condition
        {
            At, NotAt, After, AtOrAfter, Before, AtOrBefore
        }

        private void Awake()
        {
            CheckCondition();
            ProgressionManager.Instance.OnProgressionIndexChanged += OnProgressionIndexChanged;
        }

        private void OnDestroy()
        {
            if (ProgressionManager.no_instantiate_instance != null)
            {
                ProgressionManager.no_instantiate_instance.OnProgressionIndexChanged -= OnProgressionIndexChanged;    
            }
        }

        /// <summary>
        /// An empty stage array yields false for At and true for every other condition, because
        /// each loop keeps its starting value when it never runs.
        /// </summary>
        private void CheckCondition()
        {
            bool status = false;

            if(condition == ProgressionBasedActivator.Condition.At)
            {
                status = false;
                for(int i = 0; i < referenceProgressionStages.Length; ++i)
                {
                    if(ProgressionManager.Instance.IsAtStage(referenceProgressionStages[i]))
                    {
                        status = true;
                        break;
                    }
                }
            }
            else if (condition == ProgressionBasedActivator.Condition.NotAt)
            {
                status = true;
                for (int i = 0; i < referenceProgressionStages.Length; ++i)
                {
                    if (ProgressionManager.Instance.IsAtStage(referenceProgressionStages[i]))
                    {
                        status = false;
                        break;
                    }
                }
            }
            else if (condition == ProgressionBasedActivator.Condition.After)
            {
                status = true;
                for (int i = 0; i < referenceProgressionStages.Length; ++i)
                {
                    if (!ProgressionManager.Instance.IsPastStage(referenceProgressionStages[i]))
                    {
                        status = false;
                        break;
                    }
                }
            }
            else if (condition == ProgressionBasedActivator.Condition.Before)
            {
                // Before counts a stage as failing once it is reached, so it is true only while
                // every stage still lies ahead.
                status = true;
                for (int i = 0; i < referenceProgressionStages.Length; ++i)
                {
                    if (ProgressionManager.Instance.IsAtOrPastStage(referenceProgressionStages[i]))
                    {
                        status = false;
                        break;
                    }
                }
            }
            else if (condition == ProgressionBasedActivator.Condition.AtOrAfter)
            {
                status = true;
                for (int i = 0; i < referenceProgressionStages.Length; ++i)
                {
                    if (!ProgressionManager.Instance.IsAtOrPastStage(referenceProgressionStages[i]))
                    {
                        status = false;
                        break;
                    }
                }
            }
            else if (condition == ProgressionBasedActivator.Condition.AtOrBefore)
            {
                // AtOrBefore fails only on a stage already passed, so being at a stage still
                // counts.
                status = true;
                for (int i = 0; i < referenceProgressionStages.Length; ++i)
                {
                    if (ProgressionManager.Instance.IsPastStage(referenceProgressionStages[i]))
                    {
                        status = false;
                        break;
                    }
                }
            }

            if(targetObject != null)
            {
                // status is compared with stateToSet, so setting stateToSet to false inverts the
                // result: a met condition then deactivates the target.
                targetObject.SetActive(status == stateToSet);
            }
            else
            {
                if(ProgressionManager.no_instantiate_instance != null)
                {
                    ProgressionManager.no_instantiate_instance.OnProgressionIndexChanged -= OnProgressionIndexChanged;
                }
            }
        }

        [SerializeField]
        GameObject targetObject;

        [SerializeField]
        ProgressionStageData[] referenceProgressionStages;

        [SerializeField]
        private Condition condition;

        [SerializeField]
        private bool stateToSet = true;

    /// <summary>
    /// Every progression index change re-runs the whole check; the new index itself is not used.
    /// </summary>
    private void OnProgressionIndexChanged(int obj)
            {
                CheckCondition();
            }

    }
    }
