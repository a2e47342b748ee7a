/*
 * Supplies the block prefab and, after spawning, passes the configured mesh and direction to the
 * new block's Setup.
 */
using UnityEngine;
using LanlaLin;

public class MeeseeksBoxBlockPrefabIniter : MonoBehaviourPrefabIniter {

	[SerializeField]
	private MeeseeksBoxBlock prefab;
	[SerializeField]
	private Mesh mesh;
	[SerializeField]
	private Vector3 direction;

	public override MonoBehaviour GetPrefab()
	{
		return prefab;
	}

	public override void Init(MonoBehaviour spawnedPrefab)
	{
		(spawnedPrefab as MeeseeksBoxBlock).Setup(mesh, direction);
	}
}
