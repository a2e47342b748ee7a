using System;
using System.Collections.Generic;
using UnityEngine;


namespace LanlaLin.Audio
{
    /// <summary>
    /// A pool with a fixed count of sources. Every source sits in either the pooled list (inactive)
    /// or the used list (active), and the two counts add up to Capacity.
    /// </summary>
    public class AudioSourceHelperPool
    {
        #region Non-Public Fields, Properties

        private int capacity;
        private List<AudioSourceHelper> pooledSources = new List<AudioSourceHelper>(); // Available subset
        private List<AudioSourceHelper> usedSources = new List<AudioSourceHelper>(); // In-use

        #endregion

        #region Public Properties

        public int Capacity
        {
            get
            {
                return capacity;
            }
        }

        public int PooledCount
        {
            get
            {
                // This is the subset of sources that are available.
                return pooledSources.Count;
            }
        }

        public int UsedCount
        {
            get
            {
                // This is the subset of sources that are active.
                return usedSources.Count;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only grows. Asking for the same capacity does nothing, and asking for less throws.
        /// </summary>
        public void Resize(int newCapacity)
        {
            // Do not use GrowTo or ShrinkTo, here, as those allow resizing to smaller capacities.

            if (newCapacity > capacity)
            {
                int numAdditional = newCapacity - capacity;
                for (int i = 0; i < numAdditional; ++i)
                {
                    AudioSourceHelper audioSource = CreateNewAudioSource();

                    // Optimization to prevent OnDisable from being hit... toggle after reparetning in the manager.
                    PrepareAudioSourceForPool(audioSource);

                    pooledSources.Add(audioSource);
                }

                capacity += numAdditional;
            }
            else if (newCapacity < capacity)
            {
                throw new NotImplementedException("Shrinking the LorvevelAudioSourcePool is not currently implemented.");
            }
        }

        public AudioSourceHelper GetAudioSourceFromPool()
        {
            AudioSourceHelper audioSource = null;

            // Returns null when no source is free; the pool does not grow by itself.
            if (pooledSources.Count > 0)
            {
                // Take the first from our inactive sources... do not use a stack, here, because
                // there's no guarantee we're going to return them in a specific order, so we
                // want to remove from inactive from one end while inserting them to our active pool
                // at the other.
                audioSource = pooledSources[0];
                pooledSources.RemoveAt(0);
                usedSources.Add(audioSource);

                // The source is activated only after it has moved to the used list.
                audioSource.gameObject.SetActive(true);
            }

            return audioSource;
        }

        public bool Owns(AudioSourceHelper source)
        {
            return pooledSources.Contains(source) || usedSources.Contains(source);
        }

        public void ReturnAudioSourceToPool(AudioSourceHelper source)
        {
            // Sources that are foreign to this pool or already returned are logged and left as
            // they are.
            if (usedSources.Contains(source))
            {
                PrepareAudioSourceForPool(source);

                usedSources.Remove(source);
                pooledSources.Add(source);
            }
            else
            {
                Debug.LogError("Tried returning an audio source to a pool it didn't originate from.");
            }
        }

        #endregion

        #region Non-Public Methods

        private void PrepareAudioSourceForPool(AudioSourceHelper source)
        {
            // Clearing the handler before Stop means the previous user is not told about the
            // interruption.
            source.onPlayFinished = null;
            source.Stop();
            source.transform.SetParent(AudioManager.Instance.transform, false /* worldPositionStays */);
            // Cleared again so no handler carries over to the next user.
            source.onPlayFinished = null;
            // Deactivating runs OnDisable. Playback has already stopped by then, so it reports
            // nothing.
            source.gameObject.SetActive(false);
        }

        private AudioSourceHelper CreateNewAudioSource()
        {
            GameObject newAudioObject = new GameObject("Temporary LorvevelAudioSource");

            return newAudioObject.AddComponent<AudioSourceHelper>();
        }

        #endregion
    }
}
