/*
 * Holds inspector settings for one teleport zone and, when the spawning system asks, supplies the
 * prefab and passes every setting, in order, into the spawned zone's Init.
 */
using UnityEngine;

namespace LanlaLin.Teleportation
{
	public class TeleportZonePrefabIniter : MonoBehaviourPrefabIniter
	{
		[SerializeField] private WorldItemData worldItemData;
		[SerializeField] private UniqueObjectData uniqueObjectData;
		[SerializeField] private UniqueObjectData skyData;
		[SerializeField] private TeleportCoilController teleportCoil;
		[SerializeField] private bool showDivider = true;
		[SerializeField] private Vector3 dividerOffset;
		[SerializeField] private bool canMove;
        /// <summary>
        /// Sides default to open except top and bottom, so with default settings Init enables only
        /// the top and bottom colliders.
        /// </summary>
        [SerializeField] private bool openFront = true;
        [SerializeField] private bool openBack = true;
        [SerializeField] private bool openLeft = true;
        [SerializeField] private bool openRight = true;
		[SerializeField] private bool openTop;
        [SerializeField] private bool openBottom;
		[SerializeField] private bool allowPlayerInitiatedTeleports = true;
		[SerializeField] private TeleportZone prefab;

		public override MonoBehaviour GetPrefab()
		{
			return prefab;
		}

		/// <summary>
		/// The spawned object must be a TeleportZone; anything else makes the cast null and the
		/// call throws.
		/// </summary>
		public override void Init(MonoBehaviour spawnedObj)
		{
			(spawnedObj as TeleportZone).Init(
				worldItemData,
				uniqueObjectData,
				skyData,
				teleportCoil,
				showDivider,
				dividerOffset,
				canMove,
				openFront, 
				openBack, 
				openLeft, 
				openRight,
				openTop,
				openBottom,
				allowPlayerInitiatedTeleports
			);
		}
	}
}
