/*
 * Keeps one shared list of SpacePetEnvironment components and answers two lookups over it: the
 * nearest environment by straight-line distance, and the environment whose scene root matches a
 * given transform's. Instance finds an existing manager in the scene, or creates a GameObject to
 * host one, and caches it. _instanceNoCreate returns the cached value without searching or
 * creating, so callers can check for a manager without spawning one. Both lookups only see
 * environments added through RegisterEnvironment and not yet removed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class keeps track of all the <see cref="SpacePetEnvironment"/> tied to this 
/// gameobject. It also provides several helper functions for accessing them. 
/// </summary>
class SpacePetManager : MonoBehaviour
{
    public static SpacePetManager Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = GameObject.FindObjectOfType<SpacePetManager>();

                if(_instance == null)
                {
                    _instance = new GameObject("_SpacePetManager")
                        .AddComponent<SpacePetManager>();
                }

                // DontSave is applied whether the manager was found or created, keeping it out of
                // saved scenes.
                _instance.hideFlags = HideFlags.DontSave;
            }

            return _instance;
        }
    }

    public static SpacePetManager _instanceNoCreate
    {
        get
        {
            return _instance;
        }
    }

    private static SpacePetManager _instance;

    private List<SpacePetEnvironment> environments = new List<SpacePetEnvironment>();

    public void RegisterEnvironment(SpacePetEnvironment environment)
    {
        environments.Add(environment);
    }

    public void UnregisterEnvironment(SpacePetEnvironment environment)
    {
        // List.Remove drops only the first match, so an environment registered twice stays listed
        // once.
        environments.Remove(environment);
    }

    public SpacePetEnvironment FindNearestEnvironment(Vector3 point)
    {
        SpacePetEnvironment nearestEnv = null;
        // The first environment always beats infinity; an empty list returns null, and ties keep
        // the earlier entry because the test is strict.
        float nearestDistSqr = float.PositiveInfinity;

        for(int i = 0; i < environments.Count; ++i)
        {
            float distSqr = (environments[i].transform.position - point).sqrMagnitude;
            if(distSqr < nearestDistSqr)
            {
                nearestEnv = environments[i];
                nearestDistSqr = distSqr;
            }
        }

        return nearestEnv;
    }

    public SpacePetEnvironment FindEnvironmentInSameScene(Transform obj)
    {
        Transform sceneRoot = null;

        // A held item is matched through the current zone of the hand holding it, not through its
        // own scene.
        LanlaLin.PickupableItem objPickupable = obj.GetComponent<LanlaLin.PickupableItem>();
        if(objPickupable != null && objPickupable.IsCurrInHand)
        {
            int handIndex = LanlaLin.LanlaLinStorage
                .Instance.MasterHMDAndInputController.Hands
                .IndexOf(objPickupable.CurrInteractableHand.HandController);

            sceneRoot = GlobalStorage.Instance.TeleportationController
                .CurrentHandZones[handIndex].GetSceneRoot();
        }
        else
        {
            // Check what scene the given object is in

            sceneRoot = obj.GetSceneRoot();
        }

        // Look for the environment that is also in that scene

        for(int i = 0; i < environments.Count; ++i)
        {
            if(environments[i].GetSceneRoot() == sceneRoot)
            {
                return environments[i];
            }
        }

        return null;
    }
}
