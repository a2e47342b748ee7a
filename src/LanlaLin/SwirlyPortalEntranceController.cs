using System;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin.Portals;

namespace LanlaLin
{
    // The animated portal that a portal gun shoots open (the garage portal and those in the other
    // scenes). It can be moved onto a blast shield's portal point and be retargeted at runtime,
    // which pairs it with its new target (see PortalEntranceController.Link).
    public class SwirlyPortalEntranceController : PortalEntranceController
    {
        public event Action<PortalEntranceController> OnTargetSet;
        public event Action<PortalEntranceController> OnTargetSetNotChanged;
        public event Action<PortalEntranceController> OnOpened;
        public event Action<PortalEntranceController> OnClosed;
        // Raised once the player has crossed and neither end still has the player's head or hands.
        public event Action<PortalEntranceController> OnPlayerFullyCrossedIncoming;
        public event Action<PortalEntranceController> OnPlayerFullyCrossedOutgoing;
        public event Action<SwirlyPortalEntranceController, bool> OnCanSeeOtherSideStateChanged;

        private bool canSeeOtherSide;
        private bool fullCrossPending;
        private bool fullCrossIncoming;

        // The far side shows from the start of opening until fully closed, while there is a target.
        public bool CanSeeOtherSide { get { return canSeeOtherSide; } }

        public void SetTarget(UniqueObjectData targetData)
        {
            SetTarget(targetData != null ? UniqueObjectManager.Instance.GetComponentByUniqueObjectData<PortalEntranceController>(targetData) : null);
        }

        public void SetTarget(PortalEntranceController newTarget)
        {
            if (newTarget == Target)
            {
                if (OnTargetSetNotChanged != null)
                {
                    OnTargetSetNotChanged(this);
                }
                return;
            }
            Link(newTarget);
        }

        // Moves the portal onto the point; crossers then pass through the point's wall colliders.
        public void AttachTo(AttachablePortalPoint point)
        {
            transform.SetParent(point.transform, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            tunneledColliders = point.TunneledColliders != null ? new List<Collider>(point.TunneledColliders) : new List<Collider>();
        }

        protected override void Update()
        {
            base.Update();
            if (fullCrossPending && !HasPlayerCrosser && (Target == null || !Target.HasPlayerCrosser))
            {
                fullCrossPending = false;
                Action<PortalEntranceController> handler = fullCrossIncoming ? OnPlayerFullyCrossedIncoming : OnPlayerFullyCrossedOutgoing;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }

        protected override void StateChanged()
        {
            RefreshCanSeeOtherSide();
            if (State == PortalEntranceState.Open && OnOpened != null)
            {
                OnOpened(this);
            }
            else if (State == PortalEntranceState.Closed && OnClosed != null)
            {
                OnClosed(this);
            }
        }

        protected override void TargetChanged()
        {
            RefreshCanSeeOtherSide();
            if (OnTargetSet != null)
            {
                OnTargetSet(this);
            }
        }

        protected override void PlayerCrossed(bool incoming)
        {
            fullCrossPending = true;
            fullCrossIncoming = incoming;
        }

        private void RefreshCanSeeOtherSide()
        {
            bool canSee = State != PortalEntranceState.Closed && Target != null;
            if (canSee != canSeeOtherSide)
            {
                canSeeOtherSide = canSee;
                if (OnCanSeeOtherSideStateChanged != null)
                {
                    OnCanSeeOtherSideStateChanged(this, canSee);
                }
            }
        }
    }
}
