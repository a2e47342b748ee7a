using System;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;

namespace LanlaLin.Brain {

    /// <summary>
    /// Unity adds a BrainControlledObjectInstance when this component is added in the editor, and
    /// will not remove that instance while a module depends on it.
    /// </summary>
    [RequireComponent(typeof(BrainControlledObjectInstance))]
	public abstract class BrainControlledModule : MonoBehaviour {
		
		public Action<BrainControlledModule, BrainEffectInstance> OnComplete;

		protected BrainControlledObjectInstance parentInstance;
		
		/// <summary>
		/// Ensures FindParentInstance registers only once, whichever of Awake or OnEnable runs
		/// first. A second RegisterModule for the same type would log a duplicate error.
		/// </summary>
		private bool triedToFindParent;

		// This holds a list of callbacks that are pending for effect completion - unregister yourself when the effect is done
		private List<BrainCallback> activeBrainCallbacks = new List<BrainCallback>();


		public virtual void Awake()
		{
			FindParentInstance();
		}

		/// <summary>
		/// This method was created to make sure awake order didn't matter across derived types - 
		/// we won't get this event until BrainControlledObjectInstance reigsters itself in awake, and the manager will
		/// get confused if we have to try registering ourselves first
		/// </summary>
		private void FindParentInstance()
		{
			if (!triedToFindParent) {
				triedToFindParent = true;
				parentInstance = gameObject.GetComponent<BrainControlledObjectInstance>();
				if (parentInstance != null) {
					parentInstance.RegisterModule(this);
				}
				else {
					Debug.LogError("Brain system module(s) being used on " + gameObject.name + " but no " + typeof(BrainControlledObjectInstance).ToString() + " is present",gameObject);
				}
			}
		}

		protected virtual void OnEnable()
		{
			FindParentInstance();

			// Subscribed in OnEnable and removed in OnDisable, so disabled modules ignore
			// cancellations. Keep both sides paired to avoid double subscriptions.
			parentInstance.OnNodeExecutionCancelled += CancelCallbacksForNode;
		}

		protected virtual void OnDisable()
		{
			FindParentInstance();

			parentInstance.OnNodeExecutionCancelled -= CancelCallbacksForNode;
		}
		
		
		/// <summary>
		/// Cancels and drops the pending callbacks that belong to effects of the cancelled node
		/// </summary>
		protected virtual void CancelCallbacksForNode(BrainNodeStatusController node)
		{
			
			// go through our active callbacks and have them cancel their callback delegates		
			for (int i=0; i < activeBrainCallbacks.Count; i++) {
				
				// A callback belongs to the cancelled node when its requesting effect is one of
				// that node's effect controllers.
				if (Array.IndexOf(node.EffectStatusControllersList, activeBrainCallbacks[i].RequestingEffect) > -1) {
					activeBrainCallbacks[i].Cancel();
					// Cancel runs before removal. Stepping i back means the element shifted into
					// slot i is still checked.
					activeBrainCallbacks.RemoveAt(i);
					i--;
				}
			}
		}
		
		
		/// <summary>
		/// This lets the derived effect instances themselves cause modules can be added and removed, so they can be run on objects compositionally
		/// </summary>
		protected void RegisterCallback(BrainCallback callback)
		{
			// Only one callback is kept per effect instance; a second one is dropped and logged.
			if (ContainsCallbackForEffect(callback.RequestingEffect)) {
				Debug.LogError("You tried to add a callback for the same effect twice, this means bad recursion in a brain.");
			}
			else {
				activeBrainCallbacks.Add(callback);
			}
		}

		/// <summary>
		/// This lets the derived effect instances themselves cause modules can be added and removed, so they can be run on objects compositionally
		/// </summary>
		protected void AutoUnregisterCallbackAndComplete(BrainEffectInstance requestingEffect)
		{
			// Unregistered before Complete fires, so anything reacting to completion sees no
			// pending callback left for this effect.
			UnregisterCallbackForEffect(requestingEffect);
			Complete(requestingEffect);
		}

		/// <summary>
		/// This lets us unregister a callback - call this whenever you complete your brain effect
		/// </summary>
		protected void UnregisterCallbackForEffect(BrainEffectInstance requestingEffect)
		{
			for (int i=0;i<activeBrainCallbacks.Count;i++)
			{
				if (activeBrainCallbacks[i].RequestingEffect == requestingEffect) {
					activeBrainCallbacks.RemoveAt(i);
					i--;
				}
			}
		}
		
		/// <summary>
		/// Small check to let us attempt unregistering an effect and see if the effect actually ever got registered - duplicates aren't allowed as this is reserved for bad brain recursion
		/// </summary>
		private bool ContainsCallbackForEffect(BrainEffectInstance requestingEffect)
		{
			for (int i=0;i<activeBrainCallbacks.Count;i++)
			{
				if (activeBrainCallbacks[i].RequestingEffect == requestingEffect) {
					return true;
				}
			}
			return false;
		}
        #region "protected effects (should only be called from this class or derived ones)"

        /// <summary>
        /// Causes the "Complete" action to be invoked, passing the requesting effect back up to the GameObject it lives on for event-accumulation
        /// </summary>
		protected void Complete(object requestingEffect)
		{
			if (OnComplete != null) {
				// requestingEffect must be a BrainEffectInstance or null; anything else throws
				// InvalidCastException.
				OnComplete(this, (BrainEffectInstance)requestingEffect);
			}
		}
        #endregion
    }
}
