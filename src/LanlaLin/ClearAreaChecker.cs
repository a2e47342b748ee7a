/*
 * Reports whether anything is inside the box of this object's BoxCollider by casting that box in
 * place against a fixed layer mask. Awake turns the collider into a disabled trigger, so only its
 * size is used.
 */
using LanlaLin;
using UnityEngine;

namespace LanlaLin
{
	[RequireComponent(typeof(BoxCollider))]
	public class ClearAreaChecker : MonoBehaviour
	{
		private BoxCollider boxCollider;
		private RaycastHit[] hits;

		private void Awake()
		{
			hits = new RaycastHit[1];
			boxCollider = GetComponent<BoxCollider>();
			// The cast is centred on transform.position, so any collider center offset would be
			// silently ignored.
			if (boxCollider.center != Vector3.zero)
			{
				Debug.LogError("Don't use boxCollider.center, move the transform instead!", gameObject);
			}
			boxCollider.isTrigger = true;
			boxCollider.enabled = false;
		}

		public int NumberOfCollidersInArea()
		{
			// Zero distance tests the box where it stands; with a one-slot buffer the result is
			// only 0 or 1.
			int numHit = Physics.BoxCastNonAlloc(transform.position, boxCollider.size / 2, transform.forward, hits, transform.rotation, 0f, LayerMaskHelper.OnlyIncluding(new int[] { 31, 0 }), QueryTriggerInteraction.Ignore);

			return numHit;
		}
	}
}
