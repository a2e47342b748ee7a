/*
 * In Start, puts a DispatchOnDestroyEvent on each ancestor of its GameObject and logs an error
 * naming any ancestor that is destroyed.
 */
using UnityEngine;
using LanlaLin.Events;

namespace LanlaLin.LorvevelDebug
{
    public class LogIndirectDestroy : MonoBehaviour
    {
        #region Monobehaviour
        void Start ()
        {
            // Passing false skips this object itself; the recursion then climbs through every
            // parent up to the root. Example: for a hierarchy A/B/C with this on C, A and B each
            // get one dispatcher.
            AddComponentsRecursively (this.transform, false);
        }
        #endregion

        #region Utilities

        void AddComponentsRecursively (Transform thisTransform, bool addToThis = true)
        {
            if (addToThis)
            {
                var dispatcher = thisTransform.gameObject.AddComponent<DispatchOnDestroyEvent>();
                // NotEditable stops the added component from being edited in the Inspector.
                dispatcher.hideFlags = HideFlags.NotEditable;
                dispatcher.OnWillDestroy += Dispatcher_OnWillDestroy;
            }

            if (thisTransform.parent != null) AddComponentsRecursively(thisTransform.parent);
        }

        void Dispatcher_OnWillDestroy (DispatchOnDestroyEvent obj)
        {
            // The message names this object and the destroyed ancestor.
            Debug.LogError ("One of " + gameObject.name + "'s parents was destroyed (" + obj.gameObject.name + ")");
        }
        #endregion
    }
}
