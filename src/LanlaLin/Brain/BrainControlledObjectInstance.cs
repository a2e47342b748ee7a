using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Brain {

    public class BrainControlledObjectInstance : MonoBehaviour {
        [SerializeField]
        private BrainData data;
		
		public BrainData Data { get {return data;} }

		private BrainInstanceStatusController currentRuntimeStatusController;

		public Action<BrainControlledObjectInstance, BrainControlledModule, BrainEffectInstance> OnEffectCompleted;
		public Action<BrainNodeStatusController> OnNodeExecutionCancelled; 
				

		/// <summary>
		/// Modules are special features that get run when using the onComplete action in their inspector fields. 
		/// (_For example_, If we have a "load npc and give him a pickaxe and move himn through fixed points" brain, you can call out to the npc class with the appropriate function, then use its onComplete action to alert us that he is loaded and begin the part of the brain that makes him move to the fixed positions.
		/// Removing these from a BrainControlledObjectInstance gameObject will cause those features not to run.
		/// Similarly - adding a module will let you have a (say using a npc with a hat) - "AddVikingHatToNpc" effect, which calls the module, which then attaches props to the npc depeneding on what options are relevant for the wearing a hat
		/// </summary>
		public Dictionary<string, BrainControlledModule> RegisteredModuleEvents {
			get { return registeredModuleEvents; }
		}

		public BrainInstanceStatusController CurrentRuntimeStatusController { get{ return currentRuntimeStatusController; }}

		private Dictionary<string, BrainControlledModule> registeredModuleEvents = new Dictionary<string, BrainControlledModule>();


		private void Awake()
		{
			// Registration happens in Awake, so BrainManager.Instance must be usable before any
			// Start. A null result leaves this object without a status controller, and Start then
			// does nothing.
			currentRuntimeStatusController = BrainManager.Instance.RegisterBrainControlledObjectInstance(this);

			if (currentRuntimeStatusController != null) {
				// Relays the controller's cancellations so modules listening on this object can
				// drop their pending callbacks.
				currentRuntimeStatusController.OnNodeExecutionCancelled += NodeExecutionCancelled;
			}

			if (GetComponent<BrainControlledModule_Core>() == null) {
				// Guarantees a core module on every brain object. Unity runs the new component's
				// Awake during AddComponent on an active object, and that Awake registers the
				// module here.
				gameObject.AddComponent<BrainControlledModule_Core>();
			}
		}
		
        private void Start()
        {
			// the brain has to initialize itself after all brains have been registered
			if (currentRuntimeStatusController != null) {
            	currentRuntimeStatusController.Start();
			}
        }
        
		
		private void OnDestroy()
		{
			if (BrainManager.no_instantiate_instance != null) {
				BrainManager.no_instantiate_instance.UnregisterBrainControlledObjectInstance(this);
			}
		}

		private void NodeExecutionCancelled(BrainNodeStatusController node)
		{
			if (OnNodeExecutionCancelled != null) {
				OnNodeExecutionCancelled(node);
			}
		}


		/// <summary>
		/// Registers a module so the API knows it's there and knows it'll listen for callbacks - this only happens on Awake
		/// </summary>
		public void RegisterModule(BrainControlledModule module)
		{
			// Keyed by the full type name, so only one module per concrete type can register.
			// Different subclasses each get their own entry.
			string moduleName = module.GetType().ToString();
			
			if (!registeredModuleEvents.ContainsKey(moduleName)) {
				registeredModuleEvents[ moduleName ] = module;
				// Subscribed only on first registration; a duplicate is logged and never
				// subscribed, so completions are not reported twice.
				module.OnComplete += ModuleEffectCompleted;
			}
			else {
				Debug.LogError("The same module is used twice on " + gameObject.name + ": " + module.GetType().ToString(),gameObject);
			}
		}
		
		/// <summary>
		/// Broadcast a module completion - mostly for debugging now, but would allow people to chain modules onto things in an order they may otherwise not know about
		/// </summary>
		private void ModuleEffectCompleted(BrainControlledModule module, BrainEffectInstance effect)
		{
			if (OnEffectCompleted != null) {
				OnEffectCompleted(this,module,effect);
			}
		}
	}
}
