using System;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin.Teleportation;

namespace LanlaLin.Portals
{
    // One end of a portal pair. It is entered from its front (local +z) and leads to Target, whose
    // ExitTransform (the target turned around) is where things come out. PortalCrossers are
    // followed while they are in this object's trigger; one that passes from the front to behind
    // the threshold while the portal is open comes out at the target: the player's head and hands
    // through their teleport zones, other objects moved outright.
    public class PortalEntranceController : MonoBehaviour
    {
        private class TrackedCrosser
        {
            public PortalCrosser Crosser;
            public int Overlaps;
            public bool InFront;
            public float Since;
        }

        // How long a crosser handed over from the paired end is kept without entering this end's
        // trigger.
        private const float ARRIVAL_GRACE = 0.25f;

        [SerializeField]
        private PortalEntranceController target;
        [SerializeField]
        private Transform exitTransform;
        [SerializeField]
        private TeleportZone teleportZone;
        [SerializeField]
        private PortalRenderer_RT portalRenderer;
        [SerializeField]
        private bool startOpen = false;
        [SerializeField]
        private float transitionDuration = 0.5f;

        // The colliders of the wall this portal is cut into; crossers ignore them while passing.
        public List<Collider> tunneledColliders = new List<Collider>();

        public event Action<PortalEntranceController> OnPlayerCrossedIncoming;
        public event Action<PortalEntranceController> OnPlayerCrossedOutgoing;

        private PortalEntranceState state;
        private float transitionEnd;
        private List<TrackedCrosser> crossers = new List<TrackedCrosser>();

        public PortalEntranceState State { get { return state; } }

        public PortalEntranceController Target { get { return target; } }

        public TeleportZone TeleportZone { get { return teleportZone; } }

        public Transform ExitTransform
        {
            get
            {
                if (exitTransform == null)
                {
                    exitTransform = new GameObject("Exit").transform;
                    exitTransform.SetParent(transform, false);
                    exitTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                }
                return exitTransform;
            }
        }

        public UniqueObjectData UniqueObjectData
        {
            get
            {
                UniqueObject uniqueObject = GetComponent<UniqueObject>();
                return uniqueObject != null ? uniqueObject.UniqueObjectData : null;
            }
        }

        // True while the player's head or a hand is at this end.
        internal bool HasPlayerCrosser
        {
            get { return crossers.Exists(t => t.Crosser != null && (t.Crosser.Head != null || t.Crosser.Hand != null)); }
        }

        protected virtual void Awake()
        {
            SetState(startOpen ? PortalEntranceState.Open : PortalEntranceState.Closed);
        }

        private void OnDisable()
        {
            for (int i = crossers.Count - 1; i >= 0; i--)
            {
                Untrack(crossers[i]);
            }
        }

        // Opening and closing take transitionDuration; a paired target follows along.
        public void Open()
        {
            BeginTransition(true);
            if (target != null && target.target == this)
            {
                target.BeginTransition(true);
            }
        }

        public void Close()
        {
            BeginTransition(false);
            if (target != null && target.target == this)
            {
                target.BeginTransition(false);
            }
        }

        internal void BeginTransition(bool open)
        {
            if (open ? state == PortalEntranceState.Open || state == PortalEntranceState.Opening : state == PortalEntranceState.Closed || state == PortalEntranceState.Closing)
            {
                return;
            }
            transitionEnd = Time.time + transitionDuration;
            SetState(open ? PortalEntranceState.Opening : PortalEntranceState.Closing);
        }

        // Pairs this end with newTarget both ways. The ends they were paired with before are left
        // without a target and close; newTarget follows this end's open or closed state.
        internal void Link(PortalEntranceController newTarget)
        {
            PortalEntranceController oldTarget = target;
            Retarget(this, newTarget);
            if (oldTarget != null && oldTarget != newTarget && oldTarget.target == this)
            {
                Retarget(oldTarget, null);
            }
            if (newTarget != null && newTarget != this)
            {
                if (newTarget.target != this)
                {
                    if (newTarget.target != null && newTarget.target.target == newTarget)
                    {
                        Retarget(newTarget.target, null);
                    }
                    Retarget(newTarget, this);
                }
                newTarget.BeginTransition(state == PortalEntranceState.Open || state == PortalEntranceState.Opening);
            }
        }

        private static void Retarget(PortalEntranceController entrance, PortalEntranceController newTarget)
        {
            entrance.target = newTarget;
            entrance.RefreshRenderer();
            entrance.TargetChanged();
            if (newTarget == null)
            {
                entrance.BeginTransition(false);
            }
        }

        private void SetState(PortalEntranceState newState)
        {
            state = newState;
            RefreshRenderer();
            StateChanged();
        }

        protected virtual void StateChanged()
        {
        }

        protected virtual void TargetChanged()
        {
        }

        // Called on both ends after the player's head crossed: incoming at the end come out of.
        protected virtual void PlayerCrossed(bool incoming)
        {
        }

        private void RefreshRenderer()
        {
            if (portalRenderer == null)
            {
                return;
            }
            portalRenderer.enabled = state != PortalEntranceState.Closed && target != null;
            if (target != null)
            {
                portalRenderer.thisSideRoot = transform;
                portalRenderer.otherSideRoot = target.ExitTransform;
            }
        }

        protected virtual void Update()
        {
            if ((state == PortalEntranceState.Opening || state == PortalEntranceState.Closing) && Time.time >= transitionEnd)
            {
                SetState(state == PortalEntranceState.Opening ? PortalEntranceState.Open : PortalEntranceState.Closed);
            }
        }

        private void LateUpdate()
        {
            for (int i = crossers.Count - 1; i >= 0; i--)
            {
                TrackedCrosser tracked = crossers[i];
                if (tracked.Crosser == null)
                {
                    crossers.RemoveAt(i);
                    continue;
                }
                if (tracked.Overlaps <= 0 && Time.time - tracked.Since > ARRIVAL_GRACE)
                {
                    Untrack(tracked);
                    continue;
                }
                bool inFront = IsInFront(tracked.Crosser);
                // Only a crosser inside this end's trigger can pass, so one just handed over is
                // not sent back before it has settled here.
                if (tracked.InFront && !inFront && tracked.Overlaps > 0 && state == PortalEntranceState.Open && target != null)
                {
                    Cross(tracked);
                    continue;
                }
                tracked.InFront = inFront;
                PlaceReplica(tracked.Crosser);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            PortalCrosser crosser = other.GetComponentInParent<PortalCrosser>();
            if (crosser == null || !crosser.enabled)
            {
                return;
            }
            TrackedCrosser tracked = Find(crosser) ?? Track(crosser, IsInFront(crosser));
            tracked.Overlaps++;
        }

        private void OnTriggerExit(Collider other)
        {
            PortalCrosser crosser = other.GetComponentInParent<PortalCrosser>();
            TrackedCrosser tracked = crosser != null ? Find(crosser) : null;
            if (tracked != null && --tracked.Overlaps <= 0)
            {
                Untrack(tracked);
            }
        }

        private bool IsInFront(PortalCrosser crosser)
        {
            return transform.InverseTransformPoint(crosser.transform.position).z > 0f;
        }

        private TrackedCrosser Find(PortalCrosser crosser)
        {
            return crossers.Find(t => t.Crosser == crosser);
        }

        private TrackedCrosser Track(PortalCrosser crosser, bool inFront)
        {
            TrackedCrosser tracked = new TrackedCrosser { Crosser = crosser, InFront = inFront, Since = Time.time };
            crossers.Add(tracked);
            crosser.SetEntrance(this);
            crosser.BuildCrossRenderReplica();
            if (portalRenderer != null)
            {
                portalRenderer.AddObjectNearThresholdThisSide(crosser.transform);
            }
            return tracked;
        }

        private void Untrack(TrackedCrosser tracked)
        {
            crossers.Remove(tracked);
            if (tracked.Crosser == null)
            {
                return;
            }
            if (portalRenderer != null)
            {
                portalRenderer.RemoveObjectNearThresholdThisSide(tracked.Crosser.transform);
            }
            if (tracked.Crosser.Entrance == this)
            {
                tracked.Crosser.SetEntrance(null);
                tracked.Crosser.MarkCrossRenderReplicaForDestruction();
            }
        }

        // The crosser's copy is shown at the target, where the crosser would be seen from there.
        private void PlaceReplica(PortalCrosser crosser)
        {
            Replica replica = crosser.CrossRenderReplica;
            if (replica == null)
            {
                return;
            }
            bool show = state != PortalEntranceState.Closed && target != null;
            replica.gameObject.SetActive(show);
            if (show)
            {
                MimicTransform.Mimic(crosser.transform, transform, replica.transform, target.ExitTransform);
            }
        }

        private void Cross(TrackedCrosser tracked)
        {
            PortalCrosser crosser = tracked.Crosser;
            PortalEntranceController exit = target;
            crossers.Remove(tracked);
            if (portalRenderer != null)
            {
                portalRenderer.RemoveObjectNearThresholdThisSide(crosser.transform);
            }

            if (crosser.Head != null)
            {
                TeleportationController teleportation = GlobalStorage.Instance.TeleportationController;
                // Hands that are not at the threshold come along with the head; the others cross
                // on their own.
                for (int i = 0; i < teleportation.CurrentHandZones.Length; i++)
                {
                    if (teleportation.CurrentHandZones[i] == teleportZone && !crossers.Exists(t => t.Crosser != null && t.Crosser.Hand != null && t.Crosser.HandIndex == i))
                    {
                        teleportation.TeleportHand(i, exit.TeleportZone, false);
                    }
                }
                teleportation.TeleportHead(exit.TeleportZone, true);
            }
            else if (crosser.Hand != null)
            {
                GlobalStorage.Instance.TeleportationController.TeleportHand(crosser.HandIndex, exit.TeleportZone, false);
            }
            else if (crosser.Pickupable == null || !crosser.Pickupable.IsCurrInHand)
            {
                // A held item goes with its hand; anything else is moved, keeping its motion.
                Rigidbody body = crosser.GetComponent<Rigidbody>();
                if (body != null)
                {
                    body.velocity = exit.ExitTransform.TransformVector(transform.InverseTransformVector(body.velocity));
                    body.angularVelocity = exit.ExitTransform.TransformDirection(transform.InverseTransformDirection(body.angularVelocity));
                }
                MimicTransform.Mimic(crosser.transform, transform, crosser.transform, exit.ExitTransform);
                if (crosser.Pickupable != null)
                {
                    crosser.transform.SetParent(exit.GetTransientSceneRoot(), true);
                }
            }

            exit.Arrive(crosser);
            crosser.FireCrossEvent(this);
            if (crosser.Head != null)
            {
                if (OnPlayerCrossedOutgoing != null)
                {
                    OnPlayerCrossedOutgoing(this);
                }
                PlayerCrossed(false);
                if (exit.OnPlayerCrossedIncoming != null)
                {
                    exit.OnPlayerCrossedIncoming(exit);
                }
                exit.PlayerCrossed(true);
            }
        }

        // Takes over a crosser that came out of this end, in front of it.
        private void Arrive(PortalCrosser crosser)
        {
            TrackedCrosser tracked = Find(crosser) ?? Track(crosser, true);
            tracked.InFront = true;
            tracked.Since = Time.time;
            PlaceReplica(crosser);
        }
    }
}
