/*
 * Supplies the Troy character prefab for spawning and passes this object's settings to the spawned
 * character's Setup. In the editor it draws the walk-in path.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class TroyCharacterPrefabIniter : MonoBehaviourPrefabIniter
{
    [SerializeField]
    private BrainControlledModule_TroyCharacter prefab;

    [SerializeField]
    private GameObject graphicPrefab;

    [SerializeField]
    private UniqueObjectData uniqueObj;

    [SerializeField]
    private WorldItemData worldItemData;

    [SerializeField]
    private bool shouldAnimateIntoPosition;

    [SerializeField]
    private float handOverRangeModifier;

    [SerializeField]
    private Vector3 moveIntoOffset = Vector3.zero;

    public override MonoBehaviour GetPrefab()
    {
        return prefab;
    }

    /// <summary>
    /// The spawned object is expected to be the Troy character prefab returned by GetPrefab.
    /// </summary>
    public override void Init(MonoBehaviour spawnedPrefab)
    {
        (spawnedPrefab as BrainControlledModule_TroyCharacter).Setup(uniqueObj, worldItemData, shouldAnimateIntoPosition, moveIntoOffset, graphicPrefab, handOverRangeModifier);
    }

    private void OnDrawGizmos()
    {
        if (shouldAnimateIntoPosition)
        {
            Gizmos.color = Color.yellow;
            // The line runs to the offset point, matching InitWalkin, which starts the character
            // at its position plus the offset.
            Gizmos.DrawLine(transform.position, transform.position + moveIntoOffset);
        }
    }
}
