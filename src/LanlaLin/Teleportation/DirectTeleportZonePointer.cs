/*
 * Always returns the one zone set in the inspector, whatever was hit, and ignores the seek
 * arguments.
 */
using UnityEngine;

namespace LanlaLin.Teleportation
{
	public class DirectTeleportZonePointer : MonoBehaviour, ITeleportZonePointer
	{
		[SerializeField] public TeleportZone pointToTeleportZone;

		public TeleportZone GetTargetZone(Vector3 hitPoint, Vector3 seekDirection, float remainingSeekDistance)
		{
			return pointToTeleportZone;
		}
	}
}
