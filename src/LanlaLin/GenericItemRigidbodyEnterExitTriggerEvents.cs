using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Keeps the T component of each rigidbody inside the trigger (on the rigidbody's object); rigidbodies without
    // one are still reported but not listed. Closed over a type by a subclass so it can be added as a component.
    public class GenericItemRigidbodyEnterExitTriggerEvents<T> : RigidbodyEnterExitTriggerEvents where T : Component
    {
        private readonly List<T> collectionList = new List<T>();
        private readonly Dictionary<Rigidbody, T> bodyItems = new Dictionary<Rigidbody, T>(ReferenceEqualityComparer.Instance);

        // An entry is null (destroyed) until its rigidbody's exit is noticed.
        public List<T> CollectionList { get { return collectionList; } }

        public override void ResetState()
        {
            base.ResetState();
            collectionList.Clear();
            bodyItems.Clear();
        }

        protected override void RigidbodyEntered(Rigidbody body)
        {
            T item = body.GetComponent<T>();
            if (item != null)
            {
                bodyItems[body] = item;
                collectionList.Add(item);
            }
            base.RigidbodyEntered(body);
        }

        protected override void RigidbodyExited(Rigidbody body)
        {
            T item;
            if (bodyItems.TryGetValue(body, out item))
            {
                bodyItems.Remove(body);
                collectionList.RemoveAt(collectionList.FindIndex(x => ReferenceEquals(x, item)));
            }
            base.RigidbodyExited(body);
        }
    }
}
