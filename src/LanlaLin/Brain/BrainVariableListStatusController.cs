/*
 * Holds the runtime value of every brain variable, loaded once from the BrainVariableList resource
 * and keyed by variable ID. A value changes through SetVariable or through a cause group
 * registered with BrainManager, and each change raises the variable's OnVariableChanged. An effect
 * waits on a variable by registering a condition callback, which is checked at once and after each
 * change. It calls the effect's callback the first time the comparison holds, then unsubscribes
 * and leaves the active list. CancelVariableCallback drops a waiting callback without calling it,
 * and Cleanup releases the cause groups and empties the table.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace LanlaLin.Brain {
	public class BrainVariableListStatusController 
	{

        /// <summary>
        /// Keyed by BrainVariable.ID; filled once in the constructor and emptied by Cleanup.
        /// </summary>
        Dictionary<string, BrainVariableStatusController> variableStatuses;
        public Dictionary<string, BrainVariableStatusController> VariableStatuses {
            get {
                return variableStatuses;
            }
        }
        
        /// <summary>
        /// Callbacks still waiting for their condition; each leaves the list through
        /// RemoveCallbackFromList once it fires or is cancelled.
        /// </summary>
        List<BrainVariableConditionCallback> activeCallbacks;

        public BrainVariableListStatusController() {
            variableStatuses = new Dictionary<string, BrainVariableStatusController>();
            activeCallbacks = new List<BrainVariableConditionCallback>();

            // Loaded from a Resources asset named BrainVariableList; if it is missing the table
            // stays empty and every later lookup logs that the variable was not found.
            BrainVariableListData list = Resources.Load<BrainVariableListData>("BrainVariableList");

            if (list != null) {
                for (int i = 0; i < list.Variables.Count; i++) {
                    BrainVariable v = list.Variables[i];
                    BrainVariableStatusController statusController = new BrainVariableStatusController(v);
                    // Indexer assignment, so a later variable with the same ID replaces the
                    // earlier entry instead of throwing.
                    variableStatuses[v.ID] = statusController;
                }
            }
            else {
                Debug.LogError("Couldn't load BrainVariableList!");
            }

        }

        #region Condition Callbacks
        /// <summary>
        /// Bool overload. The removal handler is attached before ForceCheck because the condition
        /// may already hold: the callback then runs during this call and the entry is removed again
        /// before it returns. An unknown ID logs an error and the callback is never called.
        /// </summary>
        public void RegisterVariableCallback(string variableID, BrainEffectInstance requestingEffect, Action<BrainEffectInstance> callbackFunc, BrainVariable.BrainVariableComparisonTypes compareType, bool compareValue) {
            if (variableStatuses.ContainsKey(variableID)) {
                BrainVariableConditionCallback c = new BrainVariableConditionCallback(variableStatuses[variableID], requestingEffect, callbackFunc, compareType, compareValue);
                activeCallbacks.Add(c);
                c.OnShouldRemoveFromList += RemoveCallbackFromList;
                c.ForceCheck();

            }
            else {
                Debug.LogError("Can't register variable callback, variable not found: " + variableID);
            }
        }

        /// <summary>
        /// Int overload, with the same order of steps and the same behaviour as the bool version.
        /// </summary>
        public void RegisterVariableCallback(string variableID, BrainEffectInstance requestingEffect, Action<BrainEffectInstance> callbackFunc, BrainVariable.BrainVariableComparisonTypes compareType, int compareValue) {
            if (variableStatuses.ContainsKey(variableID)) {
                BrainVariableConditionCallback c = new BrainVariableConditionCallback(variableStatuses[variableID], requestingEffect, callbackFunc, compareType, compareValue);
                activeCallbacks.Add(c);
                c.OnShouldRemoveFromList += RemoveCallbackFromList;
                c.ForceCheck();

            }
            else {
                Debug.LogError("Can't register variable callback, variable not found: " + variableID);
            }
        }

        /// <summary>
        /// Releases each variable's cause group, then empties the table; afterwards SetVariable and
        /// RegisterVariableCallback only log that the variable was not found.
        /// </summary>
        public void Cleanup() {
            foreach (BrainVariableStatusController s in variableStatuses.Values) {
                s.Unregister();
            }

            variableStatuses.Clear();
        }

        /// <summary>
        /// Cancels the first callback registered for this effect and returns at once, so the loop
        /// does not go on after Cancel has removed that entry from activeCallbacks; with no match
        /// nothing happens.
        /// </summary>
        public void CancelVariableCallback(BrainEffectInstance requestingEffect) {
            for (int i = 0; i < activeCallbacks.Count; i++) {
                if (activeCallbacks[i].RequestingEffect == requestingEffect) {
                    activeCallbacks[i].Cancel();
                    return;
                }
            }
        }

        void RemoveCallbackFromList(BrainVariableConditionCallback callback) {
            callback.OnShouldRemoveFromList -= RemoveCallbackFromList;
            activeCallbacks.Remove(callback);
        }



        #endregion

        /// <summary>
        /// The value is stored only when the variable is declared Int; a type mismatch or an
        /// unknown ID logs an error and changes nothing. Storing raises OnVariableChanged even when
        /// the value is unchanged.
        /// </summary>
        public void SetVariable(string variableID, int intValue) {
            if (variableStatuses.ContainsKey(variableID)) {
                if (variableStatuses[variableID].Variable.DataType == BrainVariable.BrainVariableDataTypes.Int) {
                    variableStatuses[variableID].SetIntValue(intValue);
                }
                else {
                    Debug.LogError(variableID + " is not an int variable!");
                }
            }
            else {
                Debug.LogError("Can't set variable, variable not found: " + variableID);
            }
        }

        /// <summary>
        /// Bool counterpart of the int setter, with the same checks.
        /// </summary>
        public void SetVariable(string variableID, bool boolValue) {
            if (variableStatuses.ContainsKey(variableID)) {
                if (variableStatuses[variableID].Variable.DataType == BrainVariable.BrainVariableDataTypes.Bool) {
                    variableStatuses[variableID].SetBoolValue(boolValue);
                }
                else {
                    Debug.LogError(variableID + " is not a bool variable!");
                }
            }
            else {
                Debug.LogError("Can't set variable, variable not found: " + variableID);
            }
        }

	}


    /// <summary>
    /// One pending condition on one variable. It subscribes to the variable in its constructor and
    /// unsubscribes either when the condition first holds or on Cancel, raising
    /// OnShouldRemoveFromList each time.
    /// </summary>
    public class BrainVariableConditionCallback  {

        BrainVariableStatusController variable;
        BrainEffectInstance requestingEffect;
        Action<BrainEffectInstance> onConditionMetDelegate;

        BrainVariable.BrainVariableComparisonTypes comparisonType;
        /// <summary>
        /// Only the compare field matching the constructor used is set; the other keeps its default
        /// of false or 0.
        /// </summary>
        bool compareBool;
        int compareInt;

        public BrainVariableStatusController Variable {
            get {
                return variable;
            }
        }

        public BrainEffectInstance RequestingEffect {
            get {
                return requestingEffect;
            }
        }

        public Action<BrainVariableConditionCallback> OnShouldRemoveFromList;

        public BrainVariableConditionCallback(BrainVariableStatusController _variable, BrainEffectInstance _requestingEffect, Action<BrainEffectInstance> _callback, BrainVariable.BrainVariableComparisonTypes _compareType, bool _compareBool) {
            variable = _variable;
            onConditionMetDelegate = _callback;
            comparisonType = _compareType;
            compareBool = _compareBool;

            requestingEffect = _requestingEffect;

            _variable.OnVariableChanged += VariableChanged;
        }

        public BrainVariableConditionCallback(BrainVariableStatusController _variable, BrainEffectInstance _requestingEffect, Action<BrainEffectInstance> _callback, BrainVariable.BrainVariableComparisonTypes _compareType, int _compareInt) {
            variable = _variable;
            onConditionMetDelegate = _callback;
            comparisonType = _compareType;
            compareInt = _compareInt;

            requestingEffect = _requestingEffect;

            _variable.OnVariableChanged += VariableChanged;
        }

        /// <summary>
        /// Evaluates the condition against the current value without waiting for a change.
        /// </summary>
        public void ForceCheck() {
            VariableChanged(variable);
        }

        /// <summary>
        /// Fires at most once: the callback runs first, then the subscription is removed and the
        /// owner is told to drop this entry. A false result keeps the subscription for the next
        /// change.
        /// </summary>
        void VariableChanged(BrainVariableStatusController v) {
            if (EvaluateVariableState()) {
                onConditionMetDelegate(requestingEffect);

                variable.OnVariableChanged -= VariableChanged;
                if (OnShouldRemoveFromList != null) {
                    OnShouldRemoveFromList(this);
                }
            }
        }

        public void Cancel() {
            variable.OnVariableChanged -= VariableChanged;
            if (OnShouldRemoveFromList != null) {
                OnShouldRemoveFromList(this);
            }
        }

        /// <summary>
        /// Example: an Int variable holding 5 with IsGreaterThan and compareInt 3 returns true, and
        /// with IsLessThanOrEqualTo it returns false. A Bool variable supports only IsEqualTo and
        /// IsNotEqualTo; any other comparison logs an error and returns false, so that callback
        /// never fires.
        /// </summary>
        public bool EvaluateVariableState() {

            if (variable.Variable.DataType == BrainVariable.BrainVariableDataTypes.Bool) {

                //comparison type
                if (comparisonType == BrainVariable.BrainVariableComparisonTypes.IsEqualTo) {
                    return (compareBool == variable.GetBoolValue());
                }
                else if (comparisonType == BrainVariable.BrainVariableComparisonTypes.IsNotEqualTo) {
                    return !(compareBool == variable.GetBoolValue());
                }
                else {
                    Debug.LogError("Can't use comparison type " + comparisonType + " with a bool variable!");
                    return false;
                }

            }
            else if (variable.Variable.DataType == BrainVariable.BrainVariableDataTypes.Int) {

                //comparison type
                if (comparisonType == BrainVariable.BrainVariableComparisonTypes.IsEqualTo) {
                    return (compareInt == variable.GetIntValue());
                }
                else if (comparisonType == BrainVariable.BrainVariableComparisonTypes.IsNotEqualTo) {
                    return !(compareInt == variable.GetIntValue());
                }
                else if (comparisonType == BrainVariable.BrainVariableComparisonTypes.IsGreaterThan) {
                    return (variable.GetIntValue() > compareInt);
                }
                else if (comparisonType == BrainVariable.BrainVariableComparisonTypes.IsGreaterThanOrEqualTo) {
                    return (variable.GetIntValue() >= compareInt);
                }
                else if (comparisonType == BrainVariable.BrainVariableComparisonTypes.IsLessThan) {
                    return (variable.GetIntValue() < compareInt);
                }
                else if (comparisonType == BrainVariable.BrainVariableComparisonTypes.IsLessThanOrEqualTo) {
                    return (variable.GetIntValue() <= compareInt);
                }
                else {
                    Debug.LogError("Can't use comparison type " + comparisonType + " with an int variable!");
                    return false;
                }

            }
            else {
                Debug.LogError("Unrecognized variable data type: " + variable.Variable.DataType);
                return false;
            }
        }

    }


    /// <summary>
    /// Holds one variable's current value, starting at false and 0. When the variable defines
    /// causes, its cause group is registered with BrainManager, and the group's events overwrite
    /// the value according to the variable's data type.
    /// </summary>
    public class BrainVariableStatusController {

        BrainVariable variable;
        public BrainVariable Variable {
            get {
                return variable;
            }
        }

        bool boolValue;
        int intValue;

        public Action<BrainVariableStatusController> OnVariableChanged;

        BrainCauseGroupStatusController causeGroupStatusController;

        public BrainVariableStatusController(BrainVariable v) {
            variable = v;

            // A variable without causes gets no cause group, so only SetVariable changes it and
            // Unregister has nothing to release.
            if (v.CauseGroup.Causes.Count > 0) {
                //register cause group
                causeGroupStatusController = BrainManager.Instance.RegisterCauseGroup(v.CauseGroup);
                causeGroupStatusController.OnCauseGroupCompleted += CauseGroupCompleted;
                causeGroupStatusController.OnCauseGroupUncompleted += CauseGroupUncompleted;
                causeGroupStatusController.OnCauseGroupCountChanged += CauseGroupCountChanged;
            }
        }

        public void Unregister() {
            if (causeGroupStatusController != null) {
                BrainManager.Instance.UnregisterCauseGroup(causeGroupStatusController);
                causeGroupStatusController.OnCauseGroupCompleted -= CauseGroupCompleted;
                causeGroupStatusController.OnCauseGroupUncompleted -= CauseGroupUncompleted;
                causeGroupStatusController.OnCauseGroupCountChanged -= CauseGroupCountChanged;
                // Cleared so that a second Unregister does nothing.
                causeGroupStatusController = null;
            }
        }

        public bool GetBoolValue() {
            return boolValue;
        }

        public int GetIntValue() {
            return intValue;
        }

        /// <summary>
        /// Listeners are notified on every set, changed or not, so waiting conditions are
        /// re-evaluated each time.
        /// </summary>
        public void SetBoolValue(bool v) {
            boolValue = v;

            if (OnVariableChanged != null) {
                OnVariableChanged(this);
            }
        }

        public void SetIntValue(int v) {
            intValue = v;
            if (OnVariableChanged != null) {
                OnVariableChanged(this);
            }
        }

        /// <summary>
        /// Completion and uncompletion affect only Bool variables; an Int variable follows
        /// CauseGroupCountChanged instead.
        /// </summary>
        void CauseGroupCompleted(BrainCauseGroupStatusController causeGroup) {
            if (variable.DataType == BrainVariable.BrainVariableDataTypes.Bool) {
                boolValue = true;

                if (OnVariableChanged != null) {
                    OnVariableChanged(this);
                }
            }
        }

        void CauseGroupUncompleted(BrainCauseGroupStatusController causeGroup) {
            if (variable.DataType == BrainVariable.BrainVariableDataTypes.Bool) {
                boolValue = false;

                if (OnVariableChanged != null) {
                    OnVariableChanged(this);
                }
            }
        }

        /// <summary>
        /// An Int variable takes the new count directly, so a count of 2 makes the value 2. A Bool
        /// variable is recomputed from the group's logic on every count change, which can raise
        /// OnVariableChanged with the same value as before.
        /// </summary>
        void CauseGroupCountChanged(BrainCauseGroupStatusController causeGroup, int newCount) {
            if (variable.DataType == BrainVariable.BrainVariableDataTypes.Int) {
                intValue = newCount; 

                if (OnVariableChanged != null) {
                    OnVariableChanged(this);
                }
            }
            else if (variable.DataType == BrainVariable.BrainVariableDataTypes.Bool) {
                boolValue = causeGroup.CheckIfCauseGroupLogicCompleted();

                if (OnVariableChanged != null) {
                    OnVariableChanged(this);
                }
            }
        }

    }

}
