/*
 * Each frame, after updates, tints the hot spot's glow, circle and arrow with the clear or blocked
 * material by sweeping a sphere upward from its position. It only swaps shared materials and keeps
 * no state between frames.
 */
using UnityEngine;

namespace LanlaLin.Teleportation
{
	public class TeleportHotSpot : MonoBehaviour
	{
		private const float CAST_WIDTH = 0.2f;

		[SerializeField] private Material glowClearMaterial;
		[SerializeField] private Material glowBlockedMaterial;
		[SerializeField] private Material circleClearMaterial;
		[SerializeField] private Material circleBlockedMaterial;
		[SerializeField] private Material arrowClearMaterial;
		[SerializeField] private Material arrowBlockedMaterial;
		[SerializeField] private LayerMask teleportLayerCollisionCheck;

		[SerializeField] private MeshRenderer glowRenderer;
		[SerializeField] private MeshRenderer circleRenderer;
		[SerializeField] private MeshRenderer arrowRenderer;

		[SerializeField] private ParticleSystem[] particles;
		
		private void LateUpdate()
		{
			Debug.DrawLine(transform.position, transform.position + (2 * transform.up), Color.magenta);

			// Moved down by one cast radius (0.2), the 0.2-radius sphere starts with its top at
			// the pivot and then sweeps 2 units along the object's up axis.
			Vector3 startPos = new Vector3(transform.position.x, transform.position.y - CAST_WIDTH, transform.position.z);
			RaycastHit hit;
			// Trigger colliders on the masked layers also count as blocking, because the cast
			// collides with triggers.
			bool clear = !Physics.SphereCast(startPos, CAST_WIDTH, transform.up, out hit, 2f, teleportLayerCollisionCheck, QueryTriggerInteraction.Collide);
			if(clear)
			{
				glowRenderer.sharedMaterial = glowClearMaterial;
				circleRenderer.sharedMaterial = circleClearMaterial;
				arrowRenderer.sharedMaterial = arrowClearMaterial;
			}
			else
			{
				glowRenderer.sharedMaterial = glowBlockedMaterial;
				circleRenderer.sharedMaterial = circleBlockedMaterial;
				arrowRenderer.sharedMaterial = arrowBlockedMaterial;
			}
		}
	}
}
