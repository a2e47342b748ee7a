/*
 * Raises OnWillDestroy from Unity's OnDestroy, passing the component itself to each handler. When
 * DestroySelfWhenAllListenersRemoved is set, removing the last handler destroys this component.
 */
using System;
using UnityEngine;

namespace LanlaLin.Events
{
    public class DispatchOnDestroyEvent : MonoBehaviour
    {
        #region Public Events
        private event Action <DispatchOnDestroyEvent> onWillDestroy;

        public event Action <DispatchOnDestroyEvent> OnWillDestroy
        {
            // Subscribing and unsubscribing both take the same lock object.
            add { lock(objectLock) { onWillDestroy += value; } }
            remove
            {
                lock(objectLock) { onWillDestroy -= value; }
                // Destroy(this) removes only this component, not its GameObject, and only once the
                // handler list is empty and the flag is set.
                if(onWillDestroy == null && destroySelfWhenAllListenersRemoved) Destroy(this);
            }
        }
        #endregion 

        #region Public Properties
        public bool DestroySelfWhenAllListenersRemoved { get { return destroySelfWhenAllListenersRemoved; } set { destroySelfWhenAllListenersRemoved = value; } }
        #endregion

        #region Serialized Variables
        [SerializeField, Tooltip ("If set to true, the DispatchOnDestroyEvent component will be destroyed automatically once all event listeners have been removed.")]
        private bool destroySelfWhenAllListenersRemoved;
        #endregion

        #region System
        private object objectLock = new System.Object ();
        #endregion

        #region Monobehaviour
        void OnDestroy ()
        {
            // Runs when the component is destroyed, which includes the destruction of its
            // GameObject.
            if (onWillDestroy != null) onWillDestroy (this);
        }
        #endregion
    }
}
