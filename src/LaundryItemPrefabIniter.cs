/*
 * Supplies the LaundryItem prefab to the MonoBehaviourPrefabIniter base and, after spawning,
 * stamps the configured unique-object data onto the instance.
 */
using UnityEngine;
using LanlaLin;

public class LaundryItemPrefabIniter : MonoBehaviourPrefabIniter
{
    [SerializeField]
    private LaundryItem prefab;
    [SerializeField]
    private UniqueObjectData uniqueItemData;

    public override MonoBehaviour GetPrefab()
    {
        return prefab;
    }

    public override void Init(MonoBehaviour spawnedPrefab)
    {
        if (uniqueItemData != null)
        {
            UniqueObject uniqueObject = spawnedPrefab.GetComponent<UniqueObject>();
            // Adds a UniqueObject when the spawned object lacks one; with no uniqueItemData the
            // instance is left unchanged.
            if (uniqueObject == null)
            {
                uniqueObject = spawnedPrefab.gameObject.AddComponent<UniqueObject>();
            }
            uniqueObject.ManualChangeUniqueObjectData(uniqueItemData);
        }
    }
}
