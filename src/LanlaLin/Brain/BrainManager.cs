/*
 * A lazily created singleton that survives scene loads, links brain-controlled objects to the
 * module methods their effects name, and keeps cause groups shared by reference count. Each
 * registered object's status controller forwards effects through OnExecuteEffectWithContext to
 * ExecuteEffect. ExecuteEffect finds the function in a reflection table built in Awake and invokes
 * it on the object's registered module. The causes of a cause group are filed either in the local
 * brain-event table, keyed by event name and BrainData, or with WorldEventsManager. They are
 * removed from there when the group's last registration is released.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace LanlaLin.Brain
{
    // Runs the Brain system: registers brain-controlled objects and runs their effects by calling
    // the module method each effect names, registers cause groups (their causes hear world events
    // through WorldEventsManager and brain events from here), and holds the global variables.
    public class BrainManager : MonoBehaviour
    {
        /// <summary>
        /// Set only by the Awake of the first surviving manager and cleared by its OnDestroy.
        /// </summary>
        private static BrainManager instance;

        /// <summary>
        /// Returns null when no manager exists, whereas Instance would create one.
        /// </summary>
        public static BrainManager no_instantiate_instance
        {
            get { return instance; }
        }

        public static BrainManager Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed manager as null, so a destroyed
                // one is replaced as well.
                if (instance == null)
                {
                    // Awake runs inside AddComponent and sets the instance.
                    new GameObject("_BrainManager").AddComponent<BrainManager>();
                }
                return instance;
            }
        }

        private List<BrainInstanceStatusController> registeredInstanceStatusControllers = new List<BrainInstanceStatusController>();
        /// <summary>
        /// Maps a class name to its reflected module functions; it is built once in Awake and only
        /// read by ExecuteEffect.
        /// </summary>
        private Dictionary<string, BrainControlledModuleFunctionLookup> moduleLookup;
        private BrainVariableListStatusController variableListStatus;
        /// <summary>
        /// Holds one shared status per cause group together with its Registrations count; an entry
        /// exists only while that count is above zero.
        /// </summary>
        private Dictionary<BrainCauseGroup, BrainCauseGroupStatusController> causeGroups = new Dictionary<BrainCauseGroup, BrainCauseGroupStatusController>();

        // Causes of brain events by (verb, BrainData); causes of world events are kept by
        // WorldEventsManager.
        private Dictionary<(string, BrainData), BrainCauseListObject> brainCauseLists = new Dictionary<(string, BrainData), BrainCauseListObject>();

        public List<BrainInstanceStatusController> RegisteredInstanceStatusControllers { get { return registeredInstanceStatusControllers; } }
        public BrainVariableListStatusController VariableListStatus { get { return variableListStatus; } }

        private void Awake()
        {
            // A second manager destroys its own object and leaves the first one in place.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);

            moduleLookup = BrainHelper.GetModuleClassFunctionLookup();
            // The variables register their cause groups here, so the instance is set before.
            variableListStatus = new BrainVariableListStatusController();
        }

        private void OnDestroy()
        {
            // Only the live singleton cleans up: a duplicate that was destroyed in Awake never
            // built variableListStatus.
            if (instance == this)
            {
                variableListStatus.Cleanup();
                instance = null;
            }
        }

        public BrainInstanceStatusController RegisterBrainControlledObjectInstance(BrainControlledObjectInstance objectInstance)
        {
            BrainInstanceStatusController status = new BrainInstanceStatusController(objectInstance);
            // Through this subscription, every effect this object needs to run reaches
            // ExecuteEffect.
            status.OnExecuteEffectWithContext += ExecuteEffect;
            registeredInstanceStatusControllers.Add(status);
            return status;
        }

        public void UnregisterBrainControlledObjectInstance(BrainControlledObjectInstance objectInstance)
        {
            // Only the first match is handled before returning, so an object registered twice
            // needs two calls.
            for (int i = 0; i < registeredInstanceStatusControllers.Count; i++)
            {
                // Compared by reference: a destroyed object equals null, and so every other one.
                BrainInstanceStatusController status = registeredInstanceStatusControllers[i];
                if (ReferenceEquals(status.ObjectInstance, objectInstance))
                {
                    status.CancelExecution();
                    status.OnExecuteEffectWithContext -= ExecuteEffect;
                    registeredInstanceStatusControllers.Remove(status);
                    return;
                }
            }
        }

        public BrainControlledObjectInstance GetObjectInstanceFromUniqueObjectData(UniqueObjectData data)
        {
            for (int i = 0; i < registeredInstanceStatusControllers.Count; i++)
            {
                // Objects without a UniqueObject component are skipped, and the first match wins.
                UniqueObject uniqueObject = registeredInstanceStatusControllers[i].ObjectInstance.GetComponent<UniqueObject>();
                if (uniqueObject != null && uniqueObject.UniqueObjectData == data)
                {
                    return registeredInstanceStatusControllers[i].ObjectInstance;
                }
            }
            return null;
        }

        // Calls the effect's function on the context object's module of the effect's class, with
        // the effect instance and its parameters. The module calls Complete when it is done.
        private void ExecuteEffect(BrainEffectInstance effect, BrainInstanceStatusController context)
        {
            BrainEffect data = effect.Effect;
            GameObject target = context.ObjectInstance.gameObject;
            BrainControlledModuleFunctionLookup lookup;
            MethodInfo method = null;
            BrainControlledModule module;

            // The checks run in order: a known class and function, then the object's module, then
            // the argument count. Each failure logs and skips the effect. A null ClassName is
            // rejected first, and a null FunctionToCall is looked up as an empty string, because
            // Dictionary.TryGetValue throws on a null key.
            if (data.ClassName == null || !moduleLookup.TryGetValue(data.ClassName, out lookup) || !lookup.Functions.TryGetValue(data.FunctionToCall ?? string.Empty, out method))
            {
                Debug.LogError("Brain effect on " + target.name + " calls an unknown module function: " + data.ClassName + "." + data.FunctionToCall, target);
            }
            else if (!context.ObjectInstance.RegisteredModuleEvents.TryGetValue(data.ClassName, out module))
            {
                Debug.LogError(target.name + " has no " + data.ClassName + " module to run " + data.FunctionToCall, target);
            }
            else if (method.GetParameters().Length != effect.CachedParameters.Length)
            {
                // Both counts are reported minus one because the first argument is the effect
                // instance. For example, a function taking 3 parameters with 2 cached values is
                // reported as having 1 parameter while the function takes 2.
                Debug.LogError("Brain effect " + data.ClassName + "." + data.FunctionToCall + " on " + target.name + " has " + (effect.CachedParameters.Length - 1) + " parameters, the function takes " + (method.GetParameters().Length - 1), target);
            }
            else
            {
                // MethodInfo.Invoke wraps any exception thrown by the module function in a
                // TargetInvocationException.
                method.Invoke(module, effect.CachedParameters);
            }
        }

        // A group registered more than once shares one status controller until its last holder
        // unregisters it. Its causes are filed with WorldEventsManager, or here for brain events.
        public BrainCauseGroupStatusController RegisterCauseGroup(BrainCauseGroup causeGroup)
        {
            BrainCauseGroupStatusController status;
            // Only the first registration creates the status and files its causes; later ones just
            // raise the count, so a cause is never filed twice.
            if (!causeGroups.TryGetValue(causeGroup, out status))
            {
                status = new BrainCauseGroupStatusController(causeGroup);
                causeGroups[causeGroup] = status;
                for (int i = 0; i < status.CauseStatuses.Length; i++)
                {
                    BrainCauseStatusController cause = status.CauseStatuses[i];
                    if (IsBrainEvent(cause.Cause))
                    {
                        BrainCauseListObject list;
                        // Brain-event causes with the same event name and BrainData share one
                        // list, which is created on demand.
                        if (!brainCauseLists.TryGetValue(BrainKeyOf(cause.Cause), out list))
                        {
                            list = new BrainCauseListObject();
                            list.CauseList = new List<BrainCauseStatusController>();
                            brainCauseLists[BrainKeyOf(cause.Cause)] = list;
                        }
                        list.CauseList.Add(cause);
                    }
                    else if (cause.Cause.WorldEventData != null)
                    {
                        WorldEventsManager.Instance.RegisterCause(cause.Cause, cause);
                    }
                }
            }
            // The count rises on every call, whether the group is new or shared, so each call
            // needs a matching UnregisterCauseGroup.
            status.Registrations++;
            return status;
        }

        public void UnregisterCauseGroup(BrainCauseGroup causeGroup)
        {
            BrainCauseGroupStatusController status;
            // A group with no entry is ignored.
            if (causeGroups.TryGetValue(causeGroup, out status))
            {
                UnregisterCauseGroup(status);
            }
        }

        public void UnregisterCauseGroup(BrainCauseGroupStatusController status)
        {
            status.Registrations--;
            // For example, after two registrations the first release leaves 1 and changes nothing;
            // the second reaches 0 and drops the group and all its causes.
            if (status.Registrations == 0)
            {
                causeGroups.Remove(status.Group);
                for (int i = 0; i < status.CauseStatuses.Length; i++)
                {
                    BrainCauseStatusController cause = status.CauseStatuses[i];
                    BrainCauseListObject list;
                    if (IsBrainEvent(cause.Cause))
                    {
                        if (brainCauseLists.TryGetValue(BrainKeyOf(cause.Cause), out list))
                        {
                            list.CauseList.Remove(cause);
                            // BrainCauseListObject needs at least one cause, so an empty list goes.
                            if (list.CauseList.Count == 0)
                            {
                                brainCauseLists.Remove(BrainKeyOf(cause.Cause));
                            }
                        }
                    }
                    else if (cause.Cause.WorldEventData != null && WorldEventsManager._instanceNoCreate != null)
                    {
                        WorldEventsManager._instanceNoCreate.UnregisterCause(cause.Cause, cause);
                    }
                }
            }
        }

        // Raised by the brains themselves (BRAIN_START, BRAIN_COMPLETE), for causes naming a brain.
        public void BrainEventOccurred(string verb, BrainData brain)
        {
            BrainCauseListObject list;
            // Only causes naming this exact BrainData hear the event; a verb with no filed causes
            // does nothing.
            if (brainCauseLists.TryGetValue((verb, brain), out list))
            {
                list.CauseOccurred();
            }
        }

        private static bool IsBrainEvent(BrainCause cause)
        {
            // Brain events are the world events formatted as brain instructions; they are routed
            // through this manager rather than WorldEventsManager.
            return cause.WorldEventData != null && cause.WorldEventData.FormatType == WorldEventData.FormatTypes.BrainInstructionsEvent;
        }

        private static (string, BrainData) BrainKeyOf(BrainCause cause)
        {
            // The same key is used when filing and when raising, so a cause matches
            // BrainEventOccurred(verb, brain) only when its event name equals verb and its
            // BrainData is brain.
            return (cause.WorldEventData.WorldEventName, cause.BrainData);
        }
    }
}
