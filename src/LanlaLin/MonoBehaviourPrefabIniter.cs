using UnityEngine;

namespace LanlaLin
{
    /// <summary>
    /// Inits monobehaviours on a prefab spawned by the MonoBehaviourPrefabSpawner on the same gameobject.
    /// </summary>
    [RequireComponent(typeof(MonoBehaviourPrefabSpawner))]
    public abstract class MonoBehaviourPrefabIniter : MonoBehaviour
    {
        /// <summary>
        /// RequireComponent makes Unity add a MonoBehaviourPrefabSpawner alongside any subclass.
        /// </summary>
        public abstract MonoBehaviour GetPrefab();

        public abstract void Init(MonoBehaviour spawnedPrefab);
    }
}
