/*
 * Base for components that spawn a prefab object and then place it in the hierarchy in the
 * spawner's stead. A subclass overrides SpawnPrefab, assigns lastSpawnedPrefabGO and then calls
 * DoPostSpawnOperations. That method moves the new object next to the spawner, copies the
 * spawner's local scale and can copy its name. If the spawned object carries its own spawner that
 * has already spawned, the chain is followed down to the deepest result, which is also lifted
 * beside this spawner.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using LanlaLin;


namespace LanlaLin
{
    public class BasePrefabSpawner : MonoBehaviour
    {
        public GameObject LastSpawnedPrefabGO { get { return lastSpawnedPrefabGO; } }

        [SerializeField]
        private bool useSpawnerNameForPrefab;

        [SerializeField]
        private bool wirePreviewMeshes;

        protected GameObject lastSpawnedPrefabGO;

        public virtual GameObject SpawnPrefab()
        {
            return null;
        }

        /// <summary>
        /// Requires lastSpawnedPrefabGO to be set first. Example: if the spawner sits at sibling
        /// index 3, its object goes under the same parent at index 4 and keeps its world position.
        /// </summary>
        protected void DoPostSpawnOperations()
        {
            lastSpawnedPrefabGO.RemoveCloneFromName();
            lastSpawnedPrefabGO.transform.SetParent(transform.parent, true);
            lastSpawnedPrefabGO.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
            lastSpawnedPrefabGO.transform.localScale = transform.localScale;

            if (useSpawnerNameForPrefab)
            {
                lastSpawnedPrefabGO.name = name;
            }

            // Handle nested prefabs popping the chain upwards
            if (transform.parent != null)
            {
                BasePrefabSpawner parentSpawner = lastSpawnedPrefabGO.GetComponent<BasePrefabSpawner>();
                if (parentSpawner != null && parentSpawner.LastSpawnedPrefabGO != null)
                {
                    BasePrefabSpawner childSpawner = parentSpawner.LastSpawnedPrefabGO.GetComponent<BasePrefabSpawner>();
                    while (childSpawner != null && childSpawner.LastSpawnedPrefabGO != null)
                    {
                        parentSpawner = childSpawner;
                        childSpawner = parentSpawner.LastSpawnedPrefabGO.GetComponent<BasePrefabSpawner>();
                    }
                    // The deepest object also takes index 4, which pushes the first spawned object
                    // to 5. The deepest object then becomes LastSpawnedPrefabGO.
                    parentSpawner.LastSpawnedPrefabGO.transform.SetParent(transform.parent, true);
                    parentSpawner.LastSpawnedPrefabGO.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

                    lastSpawnedPrefabGO = parentSpawner.LastSpawnedPrefabGO;
                }
            }
        }

        private static Color previewMeshColor = new Color(1, 1, 0, 0.7f);
    }
}
