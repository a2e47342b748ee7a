using UnityEngine;

namespace LanlaLin
{
    // The cleanup timer of one item the recycler watches; the timer runs in real time from creation.
    public class TrackedRecyclableItem
    {
        public TrackedRecyclableItem(PickupableItem item)
        {
            PickupableItem = item;
            TimeBeganTracking = Time.realtimeSinceStartup;
        }

        public PickupableItem PickupableItem { get; private set; }

        public float TimeBeganTracking { get; private set; }

        public bool HasTimerFinished { get; private set; }

        public void FinishTimer()
        {
            HasTimerFinished = true;
        }
    }
}
