using System;
using System.Collections.Generic;
using LanlaLin.Brain;
using UnityEngine;

namespace LanlaLin
{
    // The gameplay event bus. An event is a verb string with up to two item kinds and an optional amount;
    // it goes to the Brain causes registered for exactly that (verb, item, second item) and then to
    // OnEventOccurred.
    public class WorldEventsManager : MonoBehaviour
    {
        // item (null for EventOccurredNoItem), verb, second item (null unless applied to an item), amount
        // (NaN unless raised with an amount).
        public event Action<WorldItemData, string, WorldItemData, float> OnEventOccurred;

        private readonly Dictionary<EventKey, BrainCauseListObject> causeLists = new Dictionary<EventKey, BrainCauseListObject>();

        private static WorldEventsManager instance;

        // The current manager or null, without creating one (for OnDisable/OnDestroy paths).
        public static WorldEventsManager _instanceNoCreate { get { return instance; } }

        public static WorldEventsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<WorldEventsManager>();
                    if (instance == null)
                    {
                        new GameObject("_WorldEventsManager").AddComponent<WorldEventsManager>();
                    }
                }
                return instance;
            }
        }

        private void Awake()
        {
            if (instance == null || instance == this)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }

        // A cause hears the events whose verb is its WorldEventData's name and whose items are its
        // WorldItemData1 and WorldItemData2 (null matches an event without that item). Events with an amount
        // reach it through CheckAmount, the others through Complete.
        public void RegisterCause(BrainCause cause, BrainCauseStatusController status)
        {
            EventKey key = new EventKey(cause);
            BrainCauseListObject listObject;
            if (!causeLists.TryGetValue(key, out listObject))
            {
                listObject = new BrainCauseListObject();
                listObject.CauseList = new List<BrainCauseStatusController>();
                causeLists[key] = listObject;
            }
            if (!listObject.CauseList.Contains(status))
            {
                listObject.CauseList.Add(status);
            }
        }

        public void UnregisterCause(BrainCause cause, BrainCauseStatusController status)
        {
            EventKey key = new EventKey(cause);
            BrainCauseListObject listObject;
            if (causeLists.TryGetValue(key, out listObject))
            {
                listObject.CauseList.Remove(status);
                if (listObject.CauseList.Count == 0)
                {
                    causeLists.Remove(key);
                }
            }
        }

        public void EventOccurredSingleItem(WorldItemData item, string eventName)
        {
            Raise(item, eventName, null, float.NaN);
        }

        public void EventOccurredNoItem(string eventName)
        {
            Raise(null, eventName, null, float.NaN);
        }

        // e.g. (battery, machine, "ADDED_TO"): the battery was added to the machine.
        public void EventOccurredItemAppliedToItem(WorldItemData item, WorldItemData appliedTo, string eventName)
        {
            Raise(item, eventName, appliedTo, float.NaN);
        }

        public void EventOccurredSingleItemWithAmount(WorldItemData item, string eventName, float amount)
        {
            Raise(item, eventName, null, amount);
        }

        private void Raise(WorldItemData item, string eventName, WorldItemData item2, float amount)
        {
            BrainCauseListObject listObject;
            if (causeLists.TryGetValue(new EventKey(eventName, item, item2), out listObject) && listObject.CauseList.Count > 0)
            {
                if (float.IsNaN(amount))
                {
                    listObject.CauseOccurred();
                }
                else
                {
                    listObject.CauseOccurredWithAmount(amount);
                }
            }
            if (OnEventOccurred != null)
            {
                OnEventOccurred(item, eventName, item2, amount);
            }
        }

        private struct EventKey : IEquatable<EventKey>
        {
            private readonly string eventName;
            private readonly WorldItemData item1;
            private readonly WorldItemData item2;

            public EventKey(string eventName, WorldItemData item1, WorldItemData item2)
            {
                this.eventName = eventName;
                this.item1 = item1;
                this.item2 = item2;
            }

            public EventKey(BrainCause cause)
                : this(cause.WorldEventData != null ? cause.WorldEventData.WorldEventName : null, cause.WorldItemData1, cause.WorldItemData2)
            {
            }

            // Items compare by reference, so an unassigned (null) item only matches an event without one.
            public bool Equals(EventKey other)
            {
                return eventName == other.eventName && ReferenceEquals(item1, other.item1) && ReferenceEquals(item2, other.item2);
            }

            public override bool Equals(object obj)
            {
                return obj is EventKey && Equals((EventKey)obj);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(eventName, item1 is null ? 0 : item1.GetInstanceID(), item2 is null ? 0 : item2.GetInstanceID());
            }
        }
    }
}
