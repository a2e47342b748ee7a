/*
 * Lets brain effects wait for a named scene to finish activating or deactivating. Each method
 * completes the effect at once when there is nothing to wait for. Otherwise it creates a callback
 * that subscribes to the scene controller's completion event and starts the delayed transition
 * itself. That callback is registered with the module, with AutoUnregisterCallbackAndComplete as
 * the delegate it calls when the event fires.
 */
using LanlaLin.SceneManagement;
using System;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_SceneManagement : BrainControlledModule
    {
        public void WaitUntilSceneIsActivated(BrainEffectInstance requestingEffect, string sceneName)
        {
            // Null and empty names are both rejected with an error, and the effect still completes
            // so the brain is not left waiting.
            if (sceneName == null || sceneName == string.Empty)
            {
                UnityEngine.Debug.LogError("You specified a null sceneName in a WaitUntilSceneIsActivated brain effect");
                Complete(requestingEffect);
                return;
            }

            SceneController sceneController = GlobalStorage.Instance.MultiSceneController.GetSceneController(sceneName);

            if (sceneController == null)
            {
                UnityEngine.Debug.LogError("SceneController for " + sceneName + " is null!");
                Complete(requestingEffect);
                return;
            }

            // An already activated scene is not activated again; the effect finishes immediately.
            if (sceneController.IsActivated)
            {
                UnityEngine.Debug.Log("SceneController for " + sceneName + " was already active!");
                Complete(requestingEffect);
                return;
            }

            BrainCallback_SceneActivate callback = new BrainCallback_SceneActivate(requestingEffect, AutoUnregisterCallbackAndComplete, sceneController);
            RegisterCallback(callback);
        }

        public void WaitUntilSceneIsDeactivated(BrainEffectInstance requestingEffect, string sceneName)
        {
            if (sceneName == null || sceneName == string.Empty)
            {
                UnityEngine.Debug.LogError("You specified a null sceneName in a WaitUntilSceneIsDeactivated brain effect");
                Complete(requestingEffect);
                return;
            }

            SceneController sceneController = GlobalStorage.Instance.MultiSceneController.GetSceneController(sceneName);

            // Unlike activation, nothing is logged here: a scene with no controller, or one not
            // activated, counts as already deactivated.
            if (sceneController == null || sceneController.IsActivated == false)
            {
                Complete(requestingEffect);
                return;
            }

            BrainCallback_SceneDeactivate callback = new BrainCallback_SceneDeactivate(requestingEffect, AutoUnregisterCallbackAndComplete, sceneController);
            RegisterCallback(callback);
        }
    }

    public class BrainCallback_SceneActivate : BrainCallback
    {
        SceneController sceneController;
        public BrainCallback_SceneActivate(BrainEffectInstance requestingEffect, Action<BrainEffectInstance> completeDelegate, SceneController sceneController) : base(requestingEffect, completeDelegate)
        {
            this.sceneController = sceneController;
            // Subscribing before BeginDelayedActivation means the completion is caught even if the
            // controller raises it during that call.
            sceneController.OnActivationComplete += SceneController_OnActivationComplete;
            sceneController.BeginDelayedActivation();
        }

        private void SceneController_OnActivationComplete(SceneController obj)
        {
            // Detaches before calling completeDelegate, so one activation reports completion once.
            sceneController.OnActivationComplete -= SceneController_OnActivationComplete;
            completeDelegate(requestingEffect);
        }

        public override void Cancel()
        {
            // Cancel only detaches; the scene transition already begun is not stopped.
            sceneController.OnActivationComplete -= SceneController_OnActivationComplete;
        }
    }

    public class BrainCallback_SceneDeactivate : BrainCallback
    {
        SceneController sceneController;
        public BrainCallback_SceneDeactivate(BrainEffectInstance requestingEffect, Action<BrainEffectInstance> completeDelegate, SceneController sceneController) : base(requestingEffect, completeDelegate)
        {
            this.sceneController = sceneController;
            // Same order as activation: subscribe first, then begin the delayed deactivation.
            sceneController.OnDeactivationComplete += SceneController_OnDeactivationComplete;
            sceneController.BeginDelayedDeactivation();
        }

        private void SceneController_OnDeactivationComplete(SceneController obj)
        {
            sceneController.OnDeactivationComplete -= SceneController_OnDeactivationComplete;
            completeDelegate(requestingEffect);
        }

        public override void Cancel()
        {
            sceneController.OnDeactivationComplete -= SceneController_OnDeactivationComplete;
        }
    }
}
