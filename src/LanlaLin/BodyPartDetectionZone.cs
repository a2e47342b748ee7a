/*
 * Keeps track of which player hands and heads are inside a trigger by mapping each entering
 * collider to its part. The part is found as a hand first, then a head, then a mouth's head. A
 * part enters when its first collider is mapped and exits when its last mapped collider leaves, so
 * CountColliders over colliderParts decides both moments. The two public lists hold each part
 * while it is inside, and OnDisable empties the map and exits every listed part.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // A trigger that detects the player's hands and head (a collider of the mouth counts for its head), each once
    // however many of its colliders are inside. Events come after the lists have changed; the any-part events follow
    // the hand or head event.
    public class BodyPartDetectionZone : MonoBehaviour
    {
        private readonly List<HandController> detectedHandControllers = new List<HandController>();
        private readonly List<HeadController> detectedHeadControllers = new List<HeadController>();
        // Each collider inside that belongs to a hand or head, with that part; by reference, as destroyed ones compare equal.
        private readonly Dictionary<Collider, MonoBehaviour> colliderParts = new Dictionary<Collider, MonoBehaviour>(ReferenceEqualityComparer.Instance);

        public event Action<BodyPartDetectionZone, HandController> OnHandEntered;
        public event Action<BodyPartDetectionZone, HandController> OnHandExited;
        public event Action<BodyPartDetectionZone, HeadController> OnHeadEntered;
        public event Action<BodyPartDetectionZone, HeadController> OnHeadExited;
        public event Action<BodyPartDetectionZone> OnAnyPartEntered;
        public event Action<BodyPartDetectionZone> OnAnyPartExited;

        public List<HandController> DetectedHandControllers { get { return detectedHandControllers; } }

        public List<HeadController> DetectedHeadControllers { get { return detectedHeadControllers; } }

        private void OnTriggerEnter(Collider other)
        {
            // A collider that is already mapped, for example one reported twice, is ignored so its
            // part is not counted again.
            if (colliderParts.ContainsKey(other))
            {
                return;
            }
            // A hand wins when a collider's parents hold both a hand and a head component.
            MonoBehaviour part = other.GetComponentInParent<HandController>();
            if (part == null)
            {
                part = other.GetComponentInParent<HeadController>();
            }
            if (part == null)
            {
                MouthController mouth = other.GetComponentInParent<MouthController>();
                // A mouth without a HeadController leaves part null, so the collider is ignored.
                part = mouth != null ? mouth.HeadController : null;
            }
            if (part == null)
            {
                return;
            }
            colliderParts[other] = part;
            // A count of 1 means this is the part's first collider inside. For example, a hand
            // with two colliders enters on the first one, and the second only adds a map entry.
            if (CountColliders(part) == 1)
            {
                PartEntered(part);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            MonoBehaviour part;
            // Colliders that were never mapped, such as those of other objects, are ignored here.
            if (colliderParts.TryGetValue(other, out part))
            {
                colliderParts.Remove(other);
                // Zero means the part's last collider has left; a hand with two colliders inside
                // stays until both have exited.
                if (CountColliders(part) == 0)
                {
                    PartExited(part);
                }
            }
        }

        // A disabled zone gets no more messages, so every part leaves; what is still there enters again on enable.
        private void OnDisable()
        {
            // The lists are copied first because PartExited removes from them while the parts are
            // walked.
            List<MonoBehaviour> parts = new List<MonoBehaviour>(detectedHandControllers);
            parts.AddRange(detectedHeadControllers);
            colliderParts.Clear();
            foreach (MonoBehaviour part in parts)
            {
                PartExited(part);
            }
        }

        /// <summary>
        /// A linear scan over all mapped colliders, compared by reference so a destroyed part still
        /// matches its own entries.
        /// </summary>
        private int CountColliders(MonoBehaviour part)
        {
            int count = 0;
            foreach (MonoBehaviour p in colliderParts.Values)
            {
                if (ReferenceEquals(p, part))
                {
                    count++;
                }
            }
            return count;
        }

        private void PartEntered(MonoBehaviour part)
        {
            HandController hand = part as HandController;
            if (hand != null)
            {
                detectedHandControllers.Add(hand);
                if (OnHandEntered != null)
                {
                    OnHandEntered(this, hand);
                }
            }
            else
            {
                // Anything that is not a hand is a head, since OnTriggerEnter only maps these two
                // kinds.
                HeadController head = (HeadController)part;
                detectedHeadControllers.Add(head);
                if (OnHeadEntered != null)
                {
                    OnHeadEntered(this, head);
                }
            }
            if (OnAnyPartEntered != null)
            {
                OnAnyPartEntered(this);
            }
        }

        private void PartExited(MonoBehaviour part)
        {
            HandController hand = part as HandController;
            // ReferenceEquals is used instead of a null check so that a destroyed hand, which
            // Unity's equality reports as null, still takes the hand branch and is removed.
            if (!ReferenceEquals(hand, null))
            {
                // FindIndex matches by reference for the same reason, and it finds the entry
                // because PartEntered added it.
                detectedHandControllers.RemoveAt(detectedHandControllers.FindIndex(h => ReferenceEquals(h, hand)));
                if (OnHandExited != null)
                {
                    OnHandExited(this, hand);
                }
            }
            else
            {
                HeadController head = (HeadController)part;
                detectedHeadControllers.RemoveAt(detectedHeadControllers.FindIndex(h => ReferenceEquals(h, head)));
                if (OnHeadExited != null)
                {
                    OnHeadExited(this, head);
                }
            }
            if (OnAnyPartExited != null)
            {
                OnAnyPartExited(this);
            }
        }
    }
}
