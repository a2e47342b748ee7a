// Stand-in for the engine's UnityEventBase: the runtime listener list behind every UnityEvent; listeners are not copied by Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> listeners;

        internal void Add(Delegate listener)
        {
            if (listeners == null)
            {
                listeners = new List<Delegate>();
            }
            listeners.Add(listener);
        }

        internal void Remove(Delegate listener)
        {
            if (listeners != null)
            {
                listeners.Remove(listener);
            }
        }

        // A copy, so that listeners may add or remove listeners while the event runs.
        internal Delegate[] Listeners()
        {
            return listeners == null ? new Delegate[0] : listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            if (listeners != null)
            {
                listeners.Clear();
            }
        }
    }
}
