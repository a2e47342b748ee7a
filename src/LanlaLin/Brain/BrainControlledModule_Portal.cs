/*
 * Opens, closes and retargets portal entrances for brain effects. Each public method resolves the
 * entrance component through UniqueObjectManager and starts a coroutine that branches on the
 * entrance's current state. Open or Close is issued only from a resting state; if a transition is
 * underway, WaitForPortalState first waits for it to finish. The requesting effect is completed
 * once the entrance settles in the wanted state.
 */
using UnityEngine;
using System.Collections;
using LanlaLin.Portals;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_Portal : BrainControlledModule
    {

        public void ClosePortal(BrainEffectInstance requestingEffect, UniqueObjectData portalToClose)
        {
            // The component is passed on without a check, so a portal that does not resolve makes
            // the coroutine throw on its first State read.
            var portal = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(portalToClose);
            StartCoroutine(ClosePortalAsync(requestingEffect, portal));
        }

        IEnumerator ClosePortalAsync(BrainEffectInstance requestingEffect, SwirlyPortalEntranceController entrance)
        {
            // An entrance that is already closed completes in the same frame, before any yield.
            if(entrance.State == PortalEntranceState.Closed)
            {
                Complete(requestingEffect);
            }
            else if(entrance.State == PortalEntranceState.Open)
            {
                entrance.Close();
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Closed));
                Complete(requestingEffect);
            }
            else if (entrance.State == PortalEntranceState.Opening)
            {
                // An opening portal is allowed to finish opening before it is closed, rather than
                // being interrupted.
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Open));
                entrance.Close();
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Closed));
                Complete(requestingEffect);
            }
            else if (entrance.State == PortalEntranceState.Closing)
            {
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Closed));
                Complete(requestingEffect);
            }
        }

        public void OpenPortal(BrainEffectInstance requestingEffect, UniqueObjectData portalToOpen)
        {
            var portal = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(portalToOpen);
            StartCoroutine(OpenPortalAsync(requestingEffect, portal));
        }

        IEnumerator OpenPortalAsync(BrainEffectInstance requestingEffect, SwirlyPortalEntranceController entrance)
        {
            if(entrance.State == PortalEntranceState.Closed)
            {
                entrance.Open();
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Open));
                Complete(requestingEffect);
            }
            else if (entrance.State == PortalEntranceState.Open)
            {
                Complete(requestingEffect);
            }
            else if (entrance.State == PortalEntranceState.Opening)
            {
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Open));
                Complete(requestingEffect);
            }
            else if (entrance.State == PortalEntranceState.Closing)
            {
                // A closing portal finishes closing before Open is issued.
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Closed));
                entrance.Open();
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Open));
                Complete(requestingEffect);
            }
        }

        public void SetPortalTarget(BrainEffectInstance requestingEffect, UniqueObjectData portalSource, UniqueObjectData portalTarget)
        {
            var entrance = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(portalSource);
            var targetEntrance = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(portalTarget);
            StartCoroutine(SetPortalTargetAsync(requestingEffect, entrance, targetEntrance));
        }

        /// <summary>
        /// The target is only ever changed while the entrance is Closed. An open or opening
        /// entrance is closed, retargeted and reopened, so it ends open. A closing entrance just
        /// finishes closing, is retargeted and stays closed.
        /// </summary>
        IEnumerator SetPortalTargetAsync(BrainEffectInstance requestingEffect, SwirlyPortalEntranceController entrance, SwirlyPortalEntranceController targetEntrance)
        {
            if (entrance.State == PortalEntranceState.Closed)
            {
                entrance.SetTarget(targetEntrance);
                Complete(requestingEffect);
            }
            else if (entrance.State == PortalEntranceState.Open)
            {
                entrance.Close();
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Closed));
                entrance.SetTarget(targetEntrance);
                entrance.Open();
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Open));
                Complete(requestingEffect);
            }
            else if (entrance.State == PortalEntranceState.Opening)
            {
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Open));
                entrance.Close();
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Closed));
                entrance.SetTarget(targetEntrance);
                entrance.Open();
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Open));
                Complete(requestingEffect);
            }
            else if (entrance.State == PortalEntranceState.Closing)
            {
                yield return StartCoroutine(WaitForPortalState(entrance, PortalEntranceState.Closed));
                entrance.SetTarget(targetEntrance);
                Complete(requestingEffect);
            }
        }

        /// <summary>
        /// Polls once per frame and returns at once if the state already matches. If the entrance
        /// never reaches the state, the wait never ends and the effect is never completed.
        /// </summary>
        IEnumerator WaitForPortalState(SwirlyPortalEntranceController portal, PortalEntranceState desiredState)
        {
            while(portal.State != desiredState)
            {
                yield return null;
            }
        }

    }
}
