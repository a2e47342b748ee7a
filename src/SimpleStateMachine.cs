using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets you create a set of state concepts with associated behaviors (coroutines).
/// Used to create a state machine that knows what coroutine to begin depending on the current state.
/// Use the ChangeState method to start the state.
/// </summary>
/// <typeparam name="TStateID">A type to identify states. Enum is strongly recommended.</typeparam>
public abstract class SimpleStateMachine<TStateID> : MonoBehaviour
{
    /// <summary>
    /// returns the current active state.
    /// </summary>
    public TStateID CurrentStateID { get { return currentStateId; } }

    protected TStateID currentStateId;
    protected Coroutine currentStateCoroutine;
    protected Dictionary<TStateID, Func<IEnumerator>> states = new Dictionary<TStateID, Func<IEnumerator>>();

    /// <summary>
    /// Register the state so that the state machine can ben turned onto it.
    /// </summary>
    /// <param name="stateId">An identifier used to turn on the state.</param>
    /// <param name="stateFunc">A coroutine that will be called when the state is changed.</param>
    protected virtual void RegisterState(TStateID stateId, Func<IEnumerator> stateFunc)
    {
        // Re-registering an id replaces its coroutine instead of throwing.
        states[stateId] = stateFunc;
    }

    /// <summary>
    /// Change to the registered state. This will stop any running state coroutines and change to the new behavior.
    /// </summary>
    /// <param name="stateId">The registered state to change to.</param>
    public virtual void ChangeState(TStateID stateId)
    {
        if(currentStateCoroutine != null)
        {
            // Stopping first ensures only one state coroutine runs at a time.
            StopCoroutine(currentStateCoroutine);
            currentStateCoroutine = null;
        }

        // The id is set before the lookup. An unregistered id throws KeyNotFoundException after
        // the old coroutine was already stopped and the id changed.
        currentStateId = stateId;
        Func<IEnumerator> stateToStart = states[stateId]; 
        // A state registered with null changes the id without starting any coroutine.
        if(states[stateId] != null)
        { 
            currentStateCoroutine = StartCoroutine(stateToStart());
        }
    }
}
