/*
 * Supplies the rig prefab to the spawner base class. Once the rig is spawned, it passes the
 * configured character prefab to the rig's Setup.
 */
using UnityEngine;
using LanlaLin;

public class TroyPartyCharacterRigPrefabIniter : MonoBehaviourPrefabIniter {
	[SerializeField]
	private TroyPartyCharacterRigController prefab;
    [SerializeField]
    private GameObject characterPrefab;

	public override MonoBehaviour GetPrefab() {
		return prefab;
	}

	public override void Init(MonoBehaviour spawnedPrefab) {
		(spawnedPrefab as TroyPartyCharacterRigController).Setup(characterPrefab);
	}
}
