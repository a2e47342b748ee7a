/*
 * Runs the brains attached to one controlled object: a main brain built from the object's own
 * Data, plus extra brains started and stopped by BrainData at runtime, each wrapped in a
 * BrainDataStatusController kept in one list. While a brain is registered, its node-executed,
 * node-cancelled, editor-flash and effect-needs-to-execute events are forwarded through this
 * controller's own Action fields. Before the effect-needs-to-execute event is forwarded, the
 * effect is resolved to the status controller that acts as its context. Effect completions
 * reported by the object go back to the effect itself. The constructor registers the main brain,
 * Start enables it and runs its starting node, and CancelExecution detaches everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Brain {
	public class BrainInstanceStatusController 
	{

		BrainControlledObjectInstance objectInstance;
        public BrainControlledObjectInstance ObjectInstance {
            get {
                return objectInstance;
            }
        }

        /// <summary>
        /// Null when the object instance had no Data at construction, and then Start does nothing.
        /// StartRunningBrain never sets it, and CompleteBrainsContainingEffect keeps this brain
        /// registered after it completes.
        /// </summary>
        BrainDataStatusController mainBrainStatus;
        public BrainDataStatusController MainBrainStatus { 
            get {
                return mainBrainStatus;
            }
        }

        /// <summary>
        /// Every registered brain, the main one included. Only brains in this list have their
        /// events forwarded and are searched when an effect must be traced back to its node or
        /// brain; the getter hands out the live list, not a copy.
        /// </summary>
        List<BrainDataStatusController> allContainedBrainStatuses;
        public List<BrainDataStatusController> AllContainedBrainStatuses {
            get {
                return allContainedBrainStatuses;
            }
        }

        /// <summary>
        /// Subscribes to the object's effect completions first, so completions reach the effects
        /// until CancelExecution unsubscribes. The main brain is registered here but is neither
        /// enabled nor run until Start.
        /// </summary>
        public BrainInstanceStatusController(BrainControlledObjectInstance _objectInstance)
        {
            objectInstance = _objectInstance;
            objectInstance.OnEffectCompleted += EffectCompleted;

            allContainedBrainStatuses = new List<BrainDataStatusController>();

            if (_objectInstance.Data != null) {
                BrainDataStatusController dataStatus = new BrainDataStatusController(_objectInstance.Data, this);
                mainBrainStatus = dataStatus;
                RegisterBrainDataStatusController(dataStatus);
            }
        }

        /// <summary>
        /// Call after construction to start the main brain; it does nothing when the object had no
        /// Data.
        /// </summary>
        public void Start() {
            if (mainBrainStatus != null) {
                mainBrainStatus.SetEnabledState(true, true);
                mainBrainStatus.ExecuteNodeByID(mainBrainStatus.Data.StartingNodeID);
            }
        }

        public void CancelExecution() {
            // After this, completions reported by the object no longer reach any effect.
            objectInstance.OnEffectCompleted -= EffectCompleted;

            // UnregisterBrainDataStatusController removes each entry from
            // allContainedBrainStatuses, so the loop walks a snapshot; an index loop over the live
            // list would skip every other entry. The main brain is removed as well, although
            // mainBrainStatus still refers to it.
            BrainDataStatusController[] allRunningBrainStatusesCopy = allContainedBrainStatuses.ToArray();
            for (int i = 0; i < allRunningBrainStatusesCopy.Length; i++ ) {
                UnregisterBrainDataStatusController(allRunningBrainStatusesCopy[i]);
            }
        }

        public BrainDataStatusController StartRunningBrain(BrainData brain) {
            //check if brain is already running
            for (int i = 0; i < allContainedBrainStatuses.Count; i++) {
                // Compared by reference to the BrainData asset, so each asset runs at most once
                // per object, the main brain's Data included. A repeat start logs an error and
                // returns null, which callers must handle.
                if (allContainedBrainStatuses[i].Data == brain) {
                    Debug.LogError(brain.name + " is already running within " + objectInstance.gameObject.name, objectInstance.gameObject);
                    return null;
                }
            }

            // Registered before it is enabled and its starting node runs, so events raised by that
            // first execution are already forwarded by this controller.
            BrainDataStatusController newDataStatus = new BrainDataStatusController(brain, this);
            RegisterBrainDataStatusController(newDataStatus);

            newDataStatus.SetEnabledState(true, true);
            newDataStatus.ExecuteNodeByID(newDataStatus.Data.StartingNodeID);

            AnalyticsManager.CustomEvent("Brain Start", "Brain Name", brain.name);

            return newDataStatus;
        }

        public void StopRunningBrain(BrainData brain) {
            bool found = false;

            // Walks a snapshot because unregistering removes from the live list, and stops at the
            // first match; the duplicate check in StartRunningBrain means there is at most one.
            BrainDataStatusController[] allRunningBrainStatusesCopy = allContainedBrainStatuses.ToArray();
            for (int i = 0; i < allRunningBrainStatusesCopy.Length; i++) {
                if (allRunningBrainStatusesCopy[i].Data == brain) {
                    UnregisterBrainDataStatusController(allRunningBrainStatusesCopy[i]);
                    found = true;
                    break;
                }
            }

            // Both outcomes are only logged as information; stopping a brain that is not running
            // is not treated as an error.
            if (!found) {
                Debug.Log("Brain '" + brain.name + "' wasn't running within " + objectInstance.gameObject.name + ", so it didn't need to be stopped.", objectInstance.gameObject);
                return;
            }
            else {
                Debug.Log("Brain '" + brain.name + "' stopped and cleared within " + objectInstance.gameObject.name, objectInstance.gameObject);
            }
        }

        /// <summary>
        /// Pairs with UnregisterBrainDataStatusController: the same four events are subscribed here
        /// and removed there, so an event added to one must be added to the other.
        /// </summary>
        private void RegisterBrainDataStatusController(BrainDataStatusController status) {
            allContainedBrainStatuses.Add(status);

            status.OnEffectNeedsToExecute += EffectNeedsToExecute;
            status.OnNodeExecutionCancelled += NodeExecutionCancelled;
            status.OnNodeExecuted += NodeExecuted;
            status.OnEditorShouldFlashEffectCompletion += EditorShouldFlashEffectCompletion;
        }

        private void UnregisterBrainDataStatusController(BrainDataStatusController status) {
            // Disabled and cancelled while its events are still subscribed, so anything it raises
            // during cancellation still passes through this controller.
            status.SetEnabledState(false, false);
            status.CancelExecution();

            if (allContainedBrainStatuses.Contains(status)) {
                allContainedBrainStatuses.Remove(status);
            }
            else {
                // An unknown status is logged but still has its handlers removed below.
                Debug.LogError("Tried to unregister a brain that was not contained: " + status.Data.name, status.Data);
            }

            status.OnEffectNeedsToExecute -= EffectNeedsToExecute;
            status.OnNodeExecutionCancelled -= NodeExecutionCancelled;
            status.OnNodeExecuted -= NodeExecuted;
            status.OnEditorShouldFlashEffectCompletion -= EditorShouldFlashEffectCompletion;
        }


        //Goes straight from BDSC to Instance
        public Action<BrainEffectInstance> OnEditorShouldFlashEffectCompletion;
        /// <summary>
        /// Passes the effect to subscribers unchanged; with no subscriber the event is dropped.
        /// </summary>
        void EditorShouldFlashEffectCompletion(BrainEffectInstance effect) {
            if (OnEditorShouldFlashEffectCompletion != null) {
                OnEditorShouldFlashEffectCompletion(effect);
            }
        }

        //Goes straight from BDSC to Instance
        public Action<BrainNodeStatusController> OnNodeExecuted;
        void NodeExecuted(BrainNodeStatusController node) {
            if (OnNodeExecuted != null) {
                OnNodeExecuted(node);
            }
        }

        //Goes straight from BDSC to Instance
        public Action<BrainNodeStatusController> OnNodeExecutionCancelled;
        void NodeExecutionCancelled(BrainNodeStatusController node) {
            if (OnNodeExecutionCancelled != null) {
                OnNodeExecutionCancelled(node);
            }
        }


        //Goes straight from BDSC to Instance
        //Effects should always be taken out of their own node before being sent out
        public Action<BrainEffectInstance, BrainInstanceStatusController> OnExecuteEffectWithContext;
        /// <summary>
        /// Chooses the status controller the effect runs against: this one when ContextIsSelf,
        /// otherwise the runtime controller of the object named by ContextObject. In each failing
        /// case only an error is logged, and OnExecuteEffectWithContext is not raised for that
        /// effect.
        /// </summary>
        void EffectNeedsToExecute(BrainNodeStatusController nodeStatus, BrainEffectInstance effect) {
            //this object is the context
            if (effect.Effect.ContextIsSelf) {
                if (OnExecuteEffectWithContext != null) {
                    OnExecuteEffectWithContext(effect, this);
                }
            }
            //external object is the context
            else {
                //check if an object is specified to make sure it exists
                if (effect.Effect.ContextObject != null) {
                    //check that the object exists within the scene and has the script
                    BrainControlledObjectInstance contextObject = BrainManager.Instance.GetObjectInstanceFromUniqueObjectData(effect.Effect.ContextObject);
                    if (contextObject != null) {

                        // The error message carries the node name and ID so the effect can be
                        // found in its brain.
                        if (contextObject.CurrentRuntimeStatusController != null) {
                            //send the contextObject's status as the context
                            if (OnExecuteEffectWithContext != null) {
                                OnExecuteEffectWithContext(effect, contextObject.CurrentRuntimeStatusController);
                            }
                        }
                        else {
                            Debug.LogError(contextObject.gameObject.name + " does not have a CurrentRuntimeStatusController (Most likely you tried to call an effect on it before its GameObject did an Awake!), " +
                                "so it can't be used as context for " + objectInstance.Data.name + "'s effect! " +
                                "(Node " + nodeStatus.Node.Name + " [#" + nodeStatus.Node.ID + "])", contextObject.gameObject);
                        }
                    }
                    else {
                        Debug.LogError("Effect on " + objectInstance.gameObject.name + " is set to execute in the context of '" + effect.Effect.ContextObject.UniqueName + "', but that UniqueObject does not contain a BrainControlledObjectInstance.");
                    }
                }
                //nothing is the context, so the effect does not make sense
                else {
                    Debug.LogError("Effect on " + objectInstance.gameObject.name + " is set to have an external context, but no UniqueObjectData is specified.", objectInstance.gameObject);
                }
            }

        }

        //Goes straight from Instance's bridge to controllers
        void EffectCompleted(BrainControlledObjectInstance obj, BrainControlledModule module, BrainEffectInstance effect) {
           // Of the three arguments only the effect is used; it is told that it has completed.
           effect.DoCompletedEvent();
        }


        /// <summary>
        /// Finds the brain owning this effect, marks it complete and logs a Brain Complete
        /// analytics event. An extra brain is then unregistered, which also disables and cancels
        /// it, while the main brain stays in the list. An effect belonging to no registered brain
        /// only logs an error.
        /// </summary>
        public void CompleteBrainsContainingEffect(BrainEffectInstance effect) {
            BrainDataStatusController status = GetBrainStatusContainingEffect(effect);
            if (status != null) {
                status.Complete();

                AnalyticsManager.CustomEvent("Brain Complete", "Brain Name", status.Data.name);

                if (status != mainBrainStatus) {
                    UnregisterBrainDataStatusController(status);
                }
            }
            else {
                Debug.LogError(objectInstance.gameObject.name + " was told to Complete one of its BrainData by an effect it does not contain.");
            }
        }

        /// <summary>
        /// Linear search over every brain, node and effect that returns the first brain whose node
        /// holds this effect instance (Array.IndexOf compares with Equals), or null when none does.
        /// Each call costs brains times nodes times effects per node.
        /// </summary>
        BrainDataStatusController GetBrainStatusContainingEffect(BrainEffectInstance effect) {
            //Find the NodeStatusController.
            for (int i = 0; i < allContainedBrainStatuses.Count; i++) {
                for (int j = 0; j < allContainedBrainStatuses[i].NodeStatusControllers.Length; j++) {
                    if (Array.IndexOf(allContainedBrainStatuses[i].NodeStatusControllers[j].EffectStatusControllersList, effect) > -1) {
                        return allContainedBrainStatuses[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same search, but returns the node status controller: an effect held by the third node of
        /// the second brain returns that node. Returns null when the effect is in no registered
        /// brain.
        /// </summary>
        public BrainNodeStatusController GetNodeForEffect(BrainEffectInstance effect) {
            //Find the NodeStatusController.
            for (int i = 0; i < allContainedBrainStatuses.Count; i++) {
                for (int j = 0; j < allContainedBrainStatuses[i].NodeStatusControllers.Length; j++) {
                    if (Array.IndexOf(allContainedBrainStatuses[i].NodeStatusControllers[j].EffectStatusControllersList, effect) > -1) {
                        return allContainedBrainStatuses[i].NodeStatusControllers[j];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Public counterpart with the same search and result as GetBrainStatusContainingEffect.
        /// </summary>
        public BrainDataStatusController GetBrainForEffect(BrainEffectInstance effect) {
            for (int i = 0; i < allContainedBrainStatuses.Count; i++) {
                for (int j = 0; j < allContainedBrainStatuses[i].NodeStatusControllers.Length; j++) {
                    if (Array.IndexOf(allContainedBrainStatuses[i].NodeStatusControllers[j].EffectStatusControllersList, effect) > -1) {
                        return allContainedBrainStatuses[i];
                    }
                }
            }
            return null;
        }

	}
}
