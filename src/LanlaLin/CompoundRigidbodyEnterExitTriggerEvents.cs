/*
 * Subscribes to every trigger while enabled and keeps one list of distinct rigidbodies, each
 * inside at least one trigger, raising added or removed after the list changes. An exit is ignored
 * while another trigger still reports the body as active. Enabling first drops bodies no trigger
 * holds, then adds the triggers' current contents, so changes made while disabled are raised then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Merges several triggers into one set of rigidbodies: one is added when it enters the first of them and
    // removed when it has left them all.
    public class CompoundRigidbodyEnterExitTriggerEvents : MonoBehaviour
    {
        [SerializeField]
        private RigidbodyEnterExitTriggerEvents[] triggers = new RigidbodyEnterExitTriggerEvents[0];

        private readonly List<Rigidbody> rigidbodies = new List<Rigidbody>();

        public event Action<CompoundRigidbodyEnterExitTriggerEvents, Rigidbody> OnRigidbodyAdded;
        public event Action<CompoundRigidbodyEnterExitTriggerEvents, Rigidbody> OnRigidbodyRemoved;

        private void OnEnable()
        {
            for (int i = 0; i < triggers.Length; i++)
            {
                triggers[i].OnRigidbodyEnterTrigger += TriggerEntered;
                triggers[i].OnRigidbodyExitTrigger += TriggerExited;
            }
            // Catches up with what came and went while disabled.
            foreach (Rigidbody body in rigidbodies.ToArray())
            {
                // This drops each held body that no trigger still reports.
                TriggerExited(body);
            }
            for (int i = 0; i < triggers.Length; i++)
            {
                // Each list is copied before enumerating, because the added handlers run inside
                // this loop.
                foreach (RigidbodyEnterExitTriggerEvents.RigidbodyTriggerInfo info in triggers[i].ActiveRigidbodiesTriggerInfo.ToArray())
                {
                    TriggerEntered(info.Rigidbody);
                }
            }
        }

        private void OnDisable()
        {
            for (int i = 0; i < triggers.Length; i++)
            {
                triggers[i].OnRigidbodyEnterTrigger -= TriggerEntered;
                triggers[i].OnRigidbodyExitTrigger -= TriggerExited;
            }
        }

        private void TriggerEntered(Rigidbody body)
        {
            // A body already present through another trigger raises no second event.
            if (!rigidbodies.Exists(b => ReferenceEquals(b, body)))
            {
                rigidbodies.Add(body);
                if (OnRigidbodyAdded != null)
                {
                    OnRigidbodyAdded(this, body);
                }
            }
        }

        private void TriggerExited(Rigidbody body)
        {
            int index = rigidbodies.FindIndex(b => ReferenceEquals(b, body));
            if (index < 0)
            {
                return;
            }
            for (int i = 0; i < triggers.Length; i++)
            {
                // Any trigger still listing the body as active keeps it in the set. For example, a
                // body inside two overlapping triggers that leaves one stays until it leaves the
                // other.
                if (triggers[i].ActiveRigidbodiesTriggerInfo.Exists(info => ReferenceEquals(info.Rigidbody, body)))
                {
                    return;
                }
            }
            rigidbodies.RemoveAt(index);
            if (OnRigidbodyRemoved != null)
            {
                OnRigidbodyRemoved(this, body);
            }
        }
    }
}
