using UnityEngine;

namespace LanlaLin
{
    // Spawns its GameObject prefab in its own place: on Awake unless spawnOnAwake is off, and on each
    // SpawnPrefab call.
    public class GameObjectPrefabSpawner : BasePrefabSpawner
    {
        [SerializeField]
        private GameObject prefab;
        [SerializeField]
        private bool spawnOnAwake = true;

        private void Awake()
        {
            if (spawnOnAwake && prefab != null)
            {
                SpawnPrefab();
            }
        }

        public override GameObject SpawnPrefab()
        {
            lastSpawnedPrefabGO = Instantiate(prefab, transform.position, transform.rotation);
            DoPostSpawnOperations();
            return lastSpawnedPrefabGO;
        }
    }
}
