/*
 * Waits on progression index changes and completes the requesting effect once its condition holds.
 * It unsubscribes before completing, so completion fires at most once. Cancel drops the
 * subscription without completing.
 */
using UnityEngine;

namespace LanlaLin.Brain
{
    public class BrainCallback_Progression : BrainCallback
    {
        /// <summary>
        /// -1 is only the field default; the constructor always overwrites it.
        /// </summary>
        private int desiredProgressionIndex = -1;
        private bool mustBeExact;
        private bool mustMatch;

        public BrainCallback_Progression(BrainEffectInstance requestingEffect, System.Action<BrainEffectInstance> completeDelegate,
            int _desiredProgressionIndex, bool _mustBeExact, bool _mustMatch) : base(requestingEffect, completeDelegate)
        {
            this.desiredProgressionIndex = _desiredProgressionIndex;
            this.mustBeExact = _mustBeExact;
            this.mustMatch = _mustMatch;
            ProgressionManager.Instance.OnProgressionIndexChanged        += ProgressionChanged;
        }

        void ProgressionChanged(int newIndex)
        {
            bool desiredIndexReached = false;

            // There are three modes. Exact with match completes when the new index equals the
            // target. Exact without match completes on any other index. Non-exact completes at or
            // past the target: with a target of 3, a change to 3 or 5 fires and a change to 2 does
            // not. mustMatch is ignored when not exact.
            if(mustBeExact)
            {
                if(mustMatch)
                {
                    desiredIndexReached = (desiredProgressionIndex == newIndex);
                }
                else
                {
                    desiredIndexReached = (desiredProgressionIndex != newIndex);
                }
            }
            else
            {
                desiredIndexReached = (desiredProgressionIndex <= newIndex);
            }

            if(desiredIndexReached)
            {
                ProgressionManager.Instance.OnProgressionIndexChanged        -= ProgressionChanged;
                completeDelegate(requestingEffect);
            }
        }

        public override void Cancel()
        {
            ProgressionManager.Instance.OnProgressionIndexChanged        -= ProgressionChanged;
        }
    }
}
