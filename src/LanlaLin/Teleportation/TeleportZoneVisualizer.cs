/*
 * In the scene view, draws five stacked wire boxes, each half a unit tall, over a footprint of the
 * active room size or else 3 by 2.25, showing the play-space volume around the zone.
 */
using UnityEngine;

namespace LanlaLin.Teleportation
{
    [ExecuteInEditMode]
	public class TeleportZoneVisualizer : MonoBehaviour
	{
		private const float HEIGHT_OF_GIZMO = 2.5f;
		private const float NUMBER_OF_VERTICAL_SEGMENTS = 5f;
		private const float NUMBER_OF_HORIZONTAL_SEGMENTS = 5f;

		private Vector2 DEFAULT_LAYOUT_SIZE = new Vector2(3f, 2.25f);

		void OnDrawGizmos() 
		{
			Gizmos.color = new Color(1f, 1f, 1f, .75f);

			// The room's x and y sizes become the box width and depth.
			var roomSize = LanlaLin.PlaySpaceCustomizer.Room.hasActiveConfiguration ? LanlaLin.PlaySpaceCustomizer.Room.activeRoom.configuration.sizeInMeters : DEFAULT_LAYOUT_SIZE;
			var height = 0.5f;
			var startPos = new Vector3(transform.position.x, transform.position.y + height/2, transform.position.z);
			for (var i = 0; i < NUMBER_OF_VERTICAL_SEGMENTS; i++)
			{
				Gizmos.DrawWireCube(startPos, new Vector3(roomSize.x, height, roomSize.y));
				startPos += new Vector3(0, height, 0);
			}
		}
	}
}
