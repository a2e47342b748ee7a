using UnityEngine;

namespace LanlaLin
{
    public abstract class AbstractParticleEffectHelper : MonoBehaviour { 

        /// <summary>
        /// What to do when the ParticleEffectManager tries to retrieve
        /// more than the pool size because there were not enough inactive
        /// particle effects available: grow the pool,
        /// reuse them even though they are still active,
        /// or do nothing.
        /// </summary>
        public enum PoolExceededTypes { GrowPool, ReuseActive, DoNothing };

        /// <summary>
        /// Read through NumToPoolInManager, which raises zero or negative values to 1.
        /// </summary>
        [SerializeField]
        private int numToPoolInManager = 1;
        [SerializeField]
        private PoolExceededTypes poolExceededType = PoolExceededTypes.ReuseActive;
        [SerializeField]
        private bool notifyByWarningOnPoolExceeded = true;

        /// <summary>
        /// Holds the Time.time of the most recent play; subclasses set it.
        /// </summary>
        protected float lastTimePlayed = 0;

        public string ItemName
        {
            get
            {
                return this.name;
            }
        }

        public int NumToPoolInManager
        {
            get
            {
                // For example, 0 or -3 both give 1, so a pool always holds at least one effect.
                return Mathf.Max(this.numToPoolInManager, 1);
            }
        }

        public PoolExceededTypes PoolExceededType
        {
            get
            {
                return this.poolExceededType;
            }
        }

        public bool NotifyByWarningOnPoolExceeded
        {
            get
            {
                return this.notifyByWarningOnPoolExceeded;
            }
        }

        public float LastTimePlayed
        {
            get
            {
                return this.lastTimePlayed;
            }
        }

        /// <summary>
        /// Two helpers are equal when they share the same concrete type and the same object name,
        /// whatever the instance. GetHashCode uses only the name, so equal helpers hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || (GetType() != obj.GetType()))
            {
                return false;
            }

            return ((AbstractParticleEffectHelper)obj).ItemName.Equals(ItemName);
        }

        public override int GetHashCode()
        {
            return ItemName.GetHashCode();
        }

        public abstract void Play(); // The normal Play

        public abstract void Play(Transform follow); // Play location-relative and following the target

        public abstract void PlayWithWorldItemData(WorldItemData worldItemData);

        public abstract void PlayWithWorldItemData(Transform follow, WorldItemData worldItemData);

        public abstract void Stop();

        public abstract bool IsAlive();
    }
}
