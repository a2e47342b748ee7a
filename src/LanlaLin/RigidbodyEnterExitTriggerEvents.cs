using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Turns this trigger's collider messages into one enter and one exit per rigidbody, however many of its
    // colliders are inside, and keeps the rigidbodies inside. Colliders without a rigidbody don't count.
    public class RigidbodyEnterExitTriggerEvents : MonoBehaviour
    {
        public class RigidbodyTriggerInfo
        {
            public Rigidbody Rigidbody { get; private set; }

            public RigidbodyTriggerInfo(Rigidbody rigidbody)
            {
                Rigidbody = rigidbody;
            }
        }

        public event Action<Rigidbody> OnRigidbodyEnterTrigger;
        public event Action<Rigidbody> OnRigidbodyExitTrigger;

        // Every collider inside, with the rigidbody it belongs to; by reference, as destroyed ones compare equal.
        private readonly Dictionary<Collider, Rigidbody> colliderBodies = new Dictionary<Collider, Rigidbody>(ReferenceEqualityComparer.Instance);
        private readonly List<RigidbodyTriggerInfo> activeRigidbodiesTriggerInfo = new List<RigidbodyTriggerInfo>();

        public List<RigidbodyTriggerInfo> ActiveRigidbodiesTriggerInfo { get { return activeRigidbodiesTriggerInfo; } }

        // Forgets everything inside without raising exits; colliders still inside are found again on their next message.
        public virtual void ResetState()
        {
            colliderBodies.Clear();
            activeRigidbodiesTriggerInfo.Clear();
        }

        // Which rigidbodies are reported; all of them here.
        protected virtual bool IsTracked(Rigidbody body)
        {
            return true;
        }

        protected virtual void RigidbodyEntered(Rigidbody body)
        {
            if (OnRigidbodyEnterTrigger != null)
            {
                OnRigidbodyEnterTrigger(body);
            }
        }

        protected virtual void RigidbodyExited(Rigidbody body)
        {
            if (OnRigidbodyExitTrigger != null)
            {
                OnRigidbodyExitTrigger(body);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            Track(other);
        }

        // Also catches a collider that changed rigidbody while inside (its rigidbody removed or replaced).
        private void OnTriggerStay(Collider other)
        {
            Track(other);
        }

        private void OnTriggerExit(Collider other)
        {
            if (colliderBodies.Remove(other))
            {
                Refresh();
            }
        }

        // A rigidbody destroyed while inside leaves; its colliders that live on count for their new rigidbody.
        private void FixedUpdate()
        {
            List<Collider> stale = null;
            foreach (KeyValuePair<Collider, Rigidbody> pair in colliderBodies)
            {
                if (pair.Key == null || pair.Value == null)
                {
                    stale = stale ?? new List<Collider>();
                    stale.Add(pair.Key);
                }
            }
            if (stale == null)
            {
                return;
            }
            foreach (Collider collider in stale)
            {
                Rigidbody body = collider != null ? collider.attachedRigidbody : null;
                if (body != null)
                {
                    colliderBodies[collider] = body;
                }
                else
                {
                    colliderBodies.Remove(collider);
                }
            }
            Refresh();
        }

        // A disabled trigger gets no more messages, so everything inside leaves; what is still there enters again on enable.
        private void OnDisable()
        {
            colliderBodies.Clear();
            Refresh();
        }

        private void Track(Collider other)
        {
            Rigidbody body = other.attachedRigidbody;
            Rigidbody known;
            bool isKnown = colliderBodies.TryGetValue(other, out known);
            if (body == null)
            {
                if (isKnown)
                {
                    colliderBodies.Remove(other);
                    Refresh();
                }
                return;
            }
            if (!isKnown || known != body)
            {
                colliderBodies[other] = body;
                Refresh();
            }
        }

        // Brings the reported rigidbodies in line with the colliders inside: exits first, then enters, each raised
        // once the list is up to date.
        protected void Refresh()
        {
            List<Rigidbody> inside = new List<Rigidbody>();
            foreach (Rigidbody body in colliderBodies.Values)
            {
                if (body != null && !inside.Contains(body) && IsTracked(body))
                {
                    inside.Add(body);
                }
            }
            List<Rigidbody> exited = new List<Rigidbody>();
            for (int i = activeRigidbodiesTriggerInfo.Count - 1; i >= 0; i--)
            {
                Rigidbody body = activeRigidbodiesTriggerInfo[i].Rigidbody;
                int index = inside.FindIndex(b => ReferenceEquals(b, body));
                if (index >= 0)
                {
                    inside.RemoveAt(index);
                }
                else
                {
                    activeRigidbodiesTriggerInfo.RemoveAt(i);
                    exited.Add(body);
                }
            }
            for (int i = 0; i < inside.Count; i++)
            {
                activeRigidbodiesTriggerInfo.Add(new RigidbodyTriggerInfo(inside[i]));
            }
            for (int i = 0; i < exited.Count; i++)
            {
                RigidbodyExited(exited[i]);
            }
            for (int i = 0; i < inside.Count; i++)
            {
                RigidbodyEntered(inside[i]);
            }
        }
    }
}
