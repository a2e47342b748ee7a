/*
 * Base behaviour for one timed module. StartModule marks it as awaiting action, restarts a
 * countdown and calls the ActivateModule hook. If the countdown ends while still awaiting action,
 * OnModuleFail fires; success is signalled by calling CompleteModule, which fires
 * OnModuleComplete. Both paths end in SetModuleInactive, which stops the countdown and calls the
 * DeactivateModule hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class MicroverseMachineModuleController : MonoBehaviour 
{
    #region Variables
    private bool isAwaitingAction;
    private Coroutine countdown;
    #endregion


    #region Properties
    public event Action<MicroverseMachineModuleController> OnModuleComplete;
    public event Action<MicroverseMachineModuleController> OnModuleFail;

    public bool IsAwaitingAction
    {
        get { return isAwaitingAction; }
    }
    #endregion
    


    #region Public Methods
    public void StartModule(float timer)
    {
        isAwaitingAction = true;

        // Stopping any earlier countdown prevents an old timer from failing the module again.
        if (countdown != null)
        {
            StopCoroutine(countdown);
        }

        countdown = StartCoroutine(CountdownAsync(timer));
        ActivateModule();
    }
    #endregion


    #region Protected Methods
    protected void CompleteModule()
    {
        if (OnModuleComplete != null)
        {
            OnModuleComplete(this);
        }

        SetModuleInactive();
    }


    private void FailModule()
    {
        if (OnModuleFail != null)
        {
            OnModuleFail(this);
        }

        SetModuleInactive();
    }


    public void SetModuleInactive()
    {
        isAwaitingAction = false;

        if (countdown != null)
        {
            StopCoroutine(countdown);
            countdown = null;
        }

        DeactivateModule();
    }
    #endregion


    #region Abstract Methods
    protected virtual void DeactivateModule()
    {
        
    }
    
    protected virtual void ActivateModule()
    {
        
    }


    #endregion

    #region Coroutines
    IEnumerator CountdownAsync(float timer)
    {
        yield return new WaitForSeconds(timer);

        // Once the module has been completed or set inactive, this flag is false, so a
        // late-finishing timer does nothing.
        if (isAwaitingAction)
        {
            FailModule();
        }
    }
    #endregion
}
