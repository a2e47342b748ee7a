using UnityEngine;

namespace LanlaLin
{
    // Spawns the MonoBehaviour prefab that the sibling MonoBehaviourPrefabIniter supplies, in its own place,
    // and has the initer set it up before the spawned object wakes: on Awake unless spawnOnAwake is off,
    // and on each SpawnPrefab call.
    public class MonoBehaviourPrefabSpawner : BasePrefabSpawner
    {
        [SerializeField]
        private bool spawnOnAwake = true;

        private MonoBehaviour lastSpawnedPrefab;

        public MonoBehaviour LastSpawnedPrefab { get { return lastSpawnedPrefab; } }

        private void Awake()
        {
            MonoBehaviourPrefabIniter initer = GetComponent<MonoBehaviourPrefabIniter>();
            if (spawnOnAwake && initer != null && initer.GetPrefab() != null)
            {
                SpawnPrefab();
            }
        }

        public override GameObject SpawnPrefab()
        {
            MonoBehaviourPrefabIniter initer = GetComponent<MonoBehaviourPrefabIniter>();
            MonoBehaviour prefab = initer.GetPrefab();
            bool prefabActive = prefab.gameObject.activeSelf;
            prefab.gameObject.SetActive(false);
            lastSpawnedPrefab = Instantiate(prefab, transform.position, transform.rotation);
            prefab.gameObject.SetActive(prefabActive);
            initer.Init(lastSpawnedPrefab);
            lastSpawnedPrefab.gameObject.SetActive(prefabActive);
            lastSpawnedPrefabGO = lastSpawnedPrefab.gameObject;
            DoPostSpawnOperations();
            return lastSpawnedPrefabGO;
        }
    }
}
