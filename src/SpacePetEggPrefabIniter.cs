/*
 * Spawner setup for the egg: it gives the base class the egg prefab, then passes the configured
 * data to the spawned egg's Init.
 */
using UnityEngine;
using LanlaLin;

public class SpacePetEggPrefabIniter : MonoBehaviourPrefabIniter {
    [SerializeField] private SpacePetEggController prefab;
    [SerializeField] private UniqueObjectData uniqueObjectData;
    [SerializeField] private WorldItemData worldItemData;
    [SerializeField] private bool deactivateAfterAwake;

    public override MonoBehaviour GetPrefab() {
        return prefab;
    }

    /// <summary>
    /// Any spawned object other than the egg makes the cast null, and this call then throws.
    /// </summary>
    public override void Init(MonoBehaviour spawnedObj) {
        (spawnedObj as SpacePetEggController).Init(uniqueObjectData, worldItemData, deactivateAfterAwake);
    }
}
