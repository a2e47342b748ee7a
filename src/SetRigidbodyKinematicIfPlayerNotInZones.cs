/*
 * Keeps a rigidbody kinematic except while the player is in one of the listed teleport zones,
 * rechecking after every teleport.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Teleportation;

public class SetRigidbodyKinematicIfPlayerNotInZones : MonoBehaviour
{
	[SerializeField]
	private Rigidbody body;
	[SerializeField]
	private UniqueObjectData[] teleportZoneDatas;

	private void OnEnable()
	{
		GlobalStorage.Instance.TeleportationController.OnTeleport += OnTeleport;
	}

	private void OnDisable()
	{
		// Guards against the storage or its teleportation controller being gone when this
		// component is disabled.
		if (GlobalStorage.no_instantiate_instance != null &&
			GlobalStorage.no_instantiate_instance.TeleportationController != null)
		{
			GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= OnTeleport;
		}
	}

	private void OnTeleport(TeleportZone to, TeleportZone from)
	{
		body.isKinematic = true;

		if (body.isKinematic)
		{
			// The body becomes non-kinematic only if the current zone's data equals an entry of
			// teleportZoneDatas; with an empty list it stays kinematic.
			for (int i = 0; i < teleportZoneDatas.Length; i++)
			{
				if (GlobalStorage.no_instantiate_instance != null &&
					GlobalStorage.no_instantiate_instance.TeleportationController != null &&
					GlobalStorage.no_instantiate_instance.TeleportationController.CurrentZone.UniqueObjectData == teleportZoneDatas[i])
				{
					body.isKinematic = false;
					break;
				}
			}
		}
	}

}
