/*
 * Tracks an object that can pass through portal entrances. It records the current entrance and
 * switches physics collisions off and back on between the object's solid colliders and the
 * tunneled colliders of an entrance and its target. It relays release and crossing notices through
 * events. It can also build a visual replica of the object for rendering across a portal, and
 * tears that replica down either at once or after a delay. OnEnable refreshes the collider cache
 * before any SetEntrance call can use it, and OnDisable unhooks the release handler and destroys
 * any replica still pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Portals
{
    public class PortalCrosser : MonoBehaviour
    {
        /// <summary>
        /// Seconds DestroyCrossRenderReplicaDelayed waits before destroying the replica; a
        /// BuildCrossRenderReplica call within that window stops the coroutine and reuses the
        /// existing replica.
        /// </summary>
        private const float CROSS_RENDER_REPLICA_DESTRUCTION_DELAY = 5f;

        public HandController Hand;
        public HeadController Head;
        public PickupableItem Pickupable;
        public int HandIndex;

        private PortalEntranceController entrance;
        private Replica crossRenderReplica;
        private Coroutine crossRenderReplicaDestructionCoroutine;

        /// <summary>
        /// Non-trigger colliders on this object and its children, inactive ones included;
        /// RefreshColliderCache fills it and SetEntrance uses each entry when ignoring or restoring
        /// collisions.
        /// </summary>
        private List<Collider> cachedColliders = new List<Collider>();

        public event PortalCrosserEntranceSetEventHandler EntranceSet;
        public event PortalCrosserReleasedEventHandler Released;
        public event PortalCrosserCrossedEventHandler Crossed;

        public PortalEntranceController Entrance
        {
            get
            {
                return this.entrance;
            }
        }

        public Replica CrossRenderReplica
        {
            get
            {
                return this.crossRenderReplica;
            }
        }

        private void OnEnable()
        {
            // Refreshed on every enable, so colliders added while the component was disabled are
            // also covered.
            this.RefreshColliderCache();
            if (Pickupable != null)
            {
                Pickupable.OnReleased += this.PickupableReleased;
            }
        }

        private void OnDisable()
        {
            if (Pickupable != null)
            {
                Pickupable.OnReleased -= this.PickupableReleased;
            }
            // The timer is stopped and the replica destroyed here because a stopped coroutine
            // never finishes its delayed destruction, which would leave the replica behind.
            if (this.crossRenderReplicaDestructionCoroutine != null)
            {
                base.StopCoroutine(this.crossRenderReplicaDestructionCoroutine);
                this.crossRenderReplicaDestructionCoroutine = null;
            }
            if (this.crossRenderReplica != null)
            {
                UnityEngine.Object.Destroy(this.crossRenderReplica.gameObject);
                this.crossRenderReplica = null;
            }
        }

        internal void SetEntrance(PortalEntranceController newEntrance)
        {
            // Setting the same entrance again does nothing: no collision changes and no
            // EntranceSet event.
            if (newEntrance != entrance)
            {
                /* If there was already an entrance, clean up after it. */
                if (entrance != null)
                {
                    // Moving from an entrance to its own Target keeps the ignores, since both ends
                    // were ignored on entry. Any other change, including clearing to null,
                    // restores collisions with both ends of the old entrance.
                    if (newEntrance == null || newEntrance != entrance.Target) {
                        for (var i = 0; i < this.cachedColliders.Count; i++) {
                            for (int j = 0; j < this.entrance.tunneledColliders.Count; j++) {
                                    PhysicsSafe.IgnoreCollision(this.cachedColliders[i], this.entrance.tunneledColliders[j], false);
                            }
                            if (this.entrance.Target != null) {
                                for (int j = 0; j < this.entrance.Target.tunneledColliders.Count; j++) {
                                        PhysicsSafe.IgnoreCollision(this.cachedColliders[i], this.entrance.Target.tunneledColliders[j], false);
                                }
                            }
                        }
					}
                }
                // Mirrors the check above, so entering the old entrance's Target does not re-add
                // ignores that are still in force.
                if (newEntrance != null && (entrance == null || newEntrance != entrance.Target)) {
                    // Entry from no entrance or an unrelated one: ignore collisions against the walls of this
                    // end and of its target, so the object can pass through the wall opening from
                    // either side.
                    for (var i = 0; i < this.cachedColliders.Count; i++) {
                        for (int j = 0; j < newEntrance.tunneledColliders.Count; j++) {
                            PhysicsSafe.IgnoreCollision(this.cachedColliders[i], newEntrance.tunneledColliders[j], true);
                        }
                        if (newEntrance.Target != null) {
                            /* But lets not forget Target collisions too. */
                            for (int j = 0; j < newEntrance.Target.tunneledColliders.Count; j++) {
                                PhysicsSafe.IgnoreCollision(this.cachedColliders[i], newEntrance.Target.tunneledColliders[j], true);
                            }
                        }
                    }
				}

                // Assigned only after both collision passes because they read the old entrance;
                // subscribers receive the new value, which may be null.
                this.entrance = newEntrance;
                if(this.EntranceSet != null)
                {
                    this.EntranceSet(this, newEntrance);
                }
            }
        }

        internal void RefreshColliderCache()
        {
            this.cachedColliders.Clear();
            // Passing true includes inactive children; trigger colliders are skipped and never
            // have their collisions toggled.
            foreach(Collider col in GetComponentsInChildren<Collider>(true))
            {
                if(col.isTrigger)
                {
                    continue;
                }
                this.cachedColliders.Add(col);
            }
        }

        internal Replica BuildCrossRenderReplica()
        {
            // Cancels any pending delayed destruction, so a replica already marked for destruction
            // is returned and reused instead of being rebuilt.
            if (crossRenderReplicaDestructionCoroutine != null)
            {
                base.StopCoroutine(this.crossRenderReplicaDestructionCoroutine);
            }
            if (crossRenderReplica != null)
            {
                return crossRenderReplica;
            }
            // The replica starts inactive, and its flags are set before CopyModels copies the
            // models under this transform, with this transform as the only root.
            this.crossRenderReplica = new GameObject().AddComponent<Replica>();
            this.crossRenderReplica.gameObject.SetActive(false);
            this.crossRenderReplica.copyColliders = false;
            this.crossRenderReplica.normalizeScale = false;
            this.crossRenderReplica.addSupports = false;
            this.crossRenderReplica.supportSyncing = true;
            this.crossRenderReplica.core = this.crossRenderReplica.transform;
            this.crossRenderReplica.replicaHideFlags = HideFlags.DontSave | HideFlags.HideInInspector | HideFlags.NotEditable;
            this.crossRenderReplica.CopyModels(base.transform, new Transform[] { base.transform });
            return this.crossRenderReplica;
        }

        internal void MarkCrossRenderReplicaForDestruction()
        {
            if (this.crossRenderReplica != null)
            {
                this.crossRenderReplica.gameObject.SetActive(false);
            }
            if (crossRenderReplicaDestructionCoroutine != null)
            {
                base.StopCoroutine(this.crossRenderReplicaDestructionCoroutine);
                crossRenderReplicaDestructionCoroutine = null;
            }
            // While Hand is set, the replica is hidden but kept, with no destruction scheduled.
            if(Hand != null)
            {
                return;
            }
            // Unity cannot start a coroutine on an inactive or disabled behaviour, so in that case
            // the replica is destroyed immediately.
            if (base.isActiveAndEnabled)
            {
                this.crossRenderReplicaDestructionCoroutine = base.StartCoroutine(this.DestroyCrossRenderReplicaDelayed());
            }
            else if (crossRenderReplica != null)
            {
                UnityEngine.Object.Destroy(crossRenderReplica.gameObject);
                crossRenderReplica = null;
            }
        }

        private System.Collections.IEnumerator DestroyCrossRenderReplicaDelayed()
        {
            yield return new WaitForSeconds(CROSS_RENDER_REPLICA_DESTRUCTION_DELAY);
            if (crossRenderReplica != null)
            {
                UnityEngine.Object.Destroy(crossRenderReplica.gameObject);
                crossRenderReplica = null;
            }
            // Cleared so later calls see that no destruction is pending.
            crossRenderReplicaDestructionCoroutine = null;
        }

        internal void FireCrossEvent(PortalEntranceController portalEntrance)
        {
            if (this.Crossed != null)
            {
                // Passes the entrance that was crossed together with its Target, which may be
                // null.
                this.Crossed(this, portalEntrance, portalEntrance.Target);
            }
        }

        /// <summary>
        /// Adapts Pickupable.OnReleased to the Released event, dropping the grabbable argument.
        /// </summary>
        private void PickupableReleased(GrabbableItem grabbable)
        {
            if (this.Released != null)
            {
                this.Released(this);
            }
        }
    }
}
