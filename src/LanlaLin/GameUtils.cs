using UnityEngine;

namespace LanlaLin
{
    public static class GameUtils
    {
        // Called right before a full (single) scene load. Everything that outlives the load is
        // cleared of ties to the scene that goes away: pending delayed callbacks are cancelled, the
        // player drops what it holds and wears, the runtime spawns under the persistent transient
        // root are destroyed, and the multi-scene controller may load its scenes again for the new
        // scene.
        public static void CleanupAllSystemInPreparationForSceneChange()
        {
            TimeManager.CancelAllInvokes();

            LanlaLinStorage storage = LanlaLinStorage.no_instantiate_instance;
            if (storage != null && storage.MasterHMDAndInputController != null)
            {
                MasterHMDAndInputController rig = storage.MasterHMDAndInputController;
                for (int i = 0; i < rig.Hands.Count; i++)
                {
                    rig.Hands[i].ReleaseAnythingInHand();
                }
                if (rig.Head != null)
                {
                    rig.Head.Cleanup();
                }
            }

            GlobalStorage global = GlobalStorage.no_instantiate_instance;
            if (global != null)
            {
                if (global.TransientRoot != null)
                {
                    foreach (Transform child in global.TransientRoot)
                    {
                        Object.Destroy(child.gameObject);
                    }
                }
                if (global.MultiSceneController != null)
                {
                    global.MultiSceneController.ResetHasLoadingInitiatedFlag();
                }
            }
        }
    }
}
