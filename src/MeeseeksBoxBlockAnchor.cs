/*
 * Wraps an attachable point and an interaction collider. GetBlock returns the block on the point's
 * first attached object, or null when none is attached. Enable/Disable toggle the collider's
 * GameObject while Allow/Disallow toggle the collider itself; Awake turns both on.
 */
using UnityEngine;
using LanlaLin;

public class MeeseeksBoxBlockAnchor : MonoBehaviour
{

	[SerializeField]
	private Collider interactionCollider;
	[SerializeField]
	private AttachablePoint attachablePoint;

	public AttachablePoint AttachablePoint { get { return attachablePoint; } }

	private void Awake()
	{
		AllowInteraction();
		EnableInteraction();
	}

	public MeeseeksBoxBlock GetBlock()
	{
		if (attachablePoint.NumAttachedItems == 0)
		{
			return null;
		}
		return attachablePoint.GetAttachedObject(0).GetComponent<MeeseeksBoxBlock>();
	}

	public void EnableInteraction()
	{
		interactionCollider.gameObject.SetActive(true);
	}

	public void DisableInteraction()
	{
		interactionCollider.gameObject.SetActive(false);
	}

	public void AllowInteraction()
	{
		interactionCollider.enabled = true;
	}

	public void DisallowInteraction()
	{
		interactionCollider.enabled = false;
	}

}
