using UnityEngine;
using LanlaLin;

/// <summary>
/// Controls the detachable visor of the car: disables its interaction colliders
/// when attached and destroys it when detached.
/// </summary>
public class VisorController : MonoBehaviour 
{
	[SerializeField] private AttachableItem attachableItem = null;
	[SerializeField] private GameObject interactableColliderRoot = null;

	private void OnEnable()
	{
		// Subscribed only while enabled, matching the unsubscribe in OnDisable.
		attachableItem.OnAttach += AttachableItem_OnAttach;
		attachableItem.OnDetach += AttachableItem_OnDetach;
	}

	private void OnDisable()
	{
		attachableItem.OnAttach -= AttachableItem_OnAttach;
		attachableItem.OnDetach -= AttachableItem_OnDetach;
	}

	private void AttachableItem_OnAttach(AttachableItem item, AttachablePoint point)
	{
		interactableColliderRoot.SetActive(false);
	}

	private void AttachableItem_OnDetach(AttachableItem arg1, AttachablePoint arg2)
	{
		// Detaching destroys the whole visor, so it cannot be attached again.
		Destroy(gameObject);
	}
}
