/*
 * Until Init supplies a clip, Update does nothing. After that, each frame subtracts the elapsed
 * time from a countdown and plays one tick at the grabbable's transform, or at this object's
 * transform when there is no grabbable.
 */
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // Makes an item tick audibly: the tick plays on the item's grabbable once per interval.
    public class TickingItem : MonoBehaviour
    {
        [SerializeField]
        private float tickInterval = 1f;

        private GrabbableItem grabbable;
        private AudioClip tick;
        private float timeToNextTick;

        public void Init(GrabbableItem grabbableItem, AudioClip tickClip)
        {
            grabbable = grabbableItem;
            tick = tickClip;
            timeToNextTick = tickInterval;
        }

        private void Update()
        {
            if (tick == null)
            {
                return;
            }
            timeToNextTick -= Time.deltaTime;
            if (timeToNextTick <= 0f)
            {
                // Adding the interval instead of resetting keeps the rate steady. With an interval
                // of 1 and a countdown at -0.1, the next tick comes 0.9 seconds later.
                timeToNextTick += tickInterval;
                AudioManager.Instance.Play(tick, grabbable != null ? grabbable.transform : transform);
            }
        }
    }
}
