/*
 * Carries a teleport seek through a portal: a hit on the entrance plane is re-expressed in the
 * linked exit's space, and the controller's seek runs again from there. It returns null when this
 * pointer or the entrance is disabled, when the portal has no target, or when the hit is off the
 * entrance plane.
 */
using UnityEngine;
using LanlaLin.Portals;

namespace LanlaLin.Teleportation
{
	public class PortalTeleportZonePointer : MonoBehaviour, ITeleportZonePointer
	{
		[SerializeField] private PortalEntranceController portalEntrance;

		private TeleportationController teleportationController;

		private void Awake()
		{
			teleportationController = GlobalStorage.Instance.TeleportationController;
		}

		public TeleportZone GetTargetZone(Vector3 hitPoint, Vector3 seekDirection, float remainingSeekDistance)
		{
			if(!this.enabled || !portalEntrance.enabled) return null;
			if(portalEntrance.Target == null) return null;

			Vector3 hitPointInLocal = portalEntrance.transform.InverseTransformPoint(hitPoint);
			// The hit must lie on the entrance's local z=0 plane, within a thousandth of a unit.
			if(Mathf.Abs(hitPointInLocal.z) > 0.001f)
			{
				// just missing that portal...
				return null;
			}

			Vector3 targetSeekOrigin = portalEntrance.Target.ExitTransform.TransformPoint(hitPointInLocal);
			// Scaling by the remaining distance before transforming keeps the leftover range in
			// step with the scale of the two ends: 4 units into an entrance of scale 1 that leaves
			// an exit of scale 0.5 becomes 2.
			Vector3 seekDirectionInLocal = portalEntrance.transform.InverseTransformVector(seekDirection * remainingSeekDistance);
			Vector3 targetSeekDirection = portalEntrance.Target.ExitTransform.TransformVector(seekDirectionInLocal);
			float targetSeekDistance = targetSeekDirection.magnitude;
			targetSeekDirection = targetSeekDirection / targetSeekDistance;
			TeleportZone pointToTeleportZone = teleportationController.SeekTargetZone(
				targetSeekOrigin, 
				targetSeekDirection,
				targetSeekDistance
			);

			if(teleportationController.CurrentZone == portalEntrance.TeleportZone && pointToTeleportZone == portalEntrance.Target.TeleportZone)
			{
				// would open on its own...
				return null;
			}

			return pointToTeleportZone;
		}
	}
}
