using System;
using System.Collections;
using UnityEngine;

namespace LanlaLin
{
    // A tray socket (the DVD tray). The tray is this point's transform: open, it takes an item and lets a hand
    // take it; an item put on it is carried in and reported inserted; the eject button carries it back out.
    public class EjectableAttachablePoint : AttachablePoint
    {
        [SerializeField]
        private PushableButton ejectButton;
        // Where the open tray sits, from the closed pose (the point's pose at start), in the parent's space.
        [SerializeField]
        private Vector3 openOffset = new Vector3(0f, 0f, 0.15f);
        [SerializeField]
        private float travelTime = 0.5f;

        private Vector3 closedPosition;
        private bool isOpen;
        private bool isMoving;

        public event Action<AttachableItem> OnItemInserted;
        public event Action<AttachableItem> OnItemStartEjecting;

        protected override void Awake()
        {
            base.Awake();
            closedPosition = transform.localPosition;
            OnObjectWasAttached += ItemAttached;
            if (ejectButton != null)
            {
                ejectButton.OnButtonPushed += EjectButtonPushed;
            }
        }

        // An empty tray starts open, a filled one closed.
        protected override void Start()
        {
            base.Start();
            isOpen = !HasContents;
            transform.localPosition = isOpen ? closedPosition + openOffset : closedPosition;
        }

        private void OnDestroy()
        {
            if (ejectButton != null)
            {
                ejectButton.OnButtonPushed -= EjectButtonPushed;
            }
        }

        protected override bool Accepts(AttachableItem item)
        {
            return isOpen && !isMoving && base.Accepts(item);
        }

        internal override bool AllowsDetachByHand(AttachableItem item)
        {
            return isOpen && !isMoving && base.AllowsDetachByHand(item);
        }

        private void ItemAttached(AttachablePoint point, AttachableItem item)
        {
            if (isOpen && !isMoving)
            {
                StartCoroutine(MoveTray(false, item));
            }
        }

        private void EjectButtonPushed(PushableButton button)
        {
            if (isOpen || isMoving)
            {
                return;
            }
            AttachableItem item = HasContents ? AttachedItems[0] : null;
            if (item != null && OnItemStartEjecting != null)
            {
                OnItemStartEjecting(item);
            }
            StartCoroutine(MoveTray(true, item));
        }

        private IEnumerator MoveTray(bool open, AttachableItem item)
        {
            isMoving = true;
            Vector3 from = transform.localPosition;
            Vector3 to = open ? closedPosition + openOffset : closedPosition;
            for (float t = 0f; t < travelTime; t += Time.deltaTime)
            {
                transform.localPosition = Vector3.Lerp(from, to, t / travelTime);
                yield return null;
            }
            transform.localPosition = to;
            isMoving = false;
            isOpen = open;
            if (!open && item != null && item.CurrentlyAttachedTo == this && OnItemInserted != null)
            {
                OnItemInserted(item);
            }
        }
    }
}
