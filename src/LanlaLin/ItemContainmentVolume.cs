/*
 * Tracks items inside a container's trigger and keeps them inside while the container is capped
 * and held. Contained items' PickupableItem and EdibleItem are disabled while the cap point is
 * occupied, and re-enabled when the cap detaches or the container shatters. Two parallel lists
 * hold each rigidbody and its ContainedItem at the same index. AddBody and RemoveBody keep the
 * lists aligned, and FixedUpdate, gizmo drawing and the collision check rely on that.
 */
namespace LanlaLin
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class ItemContainmentVolume : MonoBehaviour
	{
		/// <summary>
		/// Bit mask selecting physics layer 22 only.
		/// </summary>
		const int ContainmentLayerMask = 1 << 22;

		[SerializeField]
		private PickupableItem containerPickupableItem;
		[SerializeField]
		private AttachablePoint capAttachPoint;
		[SerializeField]
		private ShatterOnCollision shatter;

		private Rigidbody containerRigidbody;
		private bool isContainerCurrentlyHeld;

		private void Awake()
		{
			if (this.shatter != null)
			{
				// Hands this volume to the shatter component through its containmentVolume field.
				this.shatter.containmentVolume = this;
			}

			if (this.containerPickupableItem == null) { Debug.LogError("PickupableItem for parent container required"); }
			if (this.capAttachPoint == null) { Debug.LogError("AttachablePoint required"); }

			this.containerRigidbody = this.containerPickupableItem.GetComponent<Rigidbody>();
			if (this.containerRigidbody == null) { Debug.LogError("Couldn't find Rigidbody on PickupableItem's GameObject"); }
		}

		private void Start()
		{
			StartCoroutine(this.DelayedItemSetup());
		}

		private void OnEnable()
		{
			// Re-applies the enable state to already tracked items so it matches the cap's current
			// state.
			SetEnableStateForAllContainedItems(!this.capAttachPoint.IsOccupied);
			this.capAttachPoint.OnObjectWasAttached += this.OnCapAttached;
			this.capAttachPoint.OnObjectWasDetached += this.OnCapDetached;
			this.containerPickupableItem.OnGrabbed += OnContainerGrabbed;
			this.containerPickupableItem.OnReleased += OnContainerReleased;

			if (this.shatter != null)
			{
				this.shatter.OnShatter += OnShatter;
			}
		}

		private void OnDisable()
		{
			this.capAttachPoint.OnObjectWasAttached -= this.OnCapAttached;
			this.capAttachPoint.OnObjectWasDetached -= this.OnCapDetached;
			this.containerPickupableItem.OnGrabbed -= OnContainerGrabbed;
			this.containerPickupableItem.OnReleased -= OnContainerReleased;

			if (this.shatter != null)
			{
				this.shatter.OnShatter -= OnShatter;
			}
		}

		/// <summary>
		/// Returns true as soon as any contact's other collider belongs to a tracked rigidbody;
		/// null rigidbodies never match because AddBody never stores null.
		/// </summary>
		public bool AreContainedItemsInCollision(Collision collision)
		{
			ContactPoint[] contacts = collision.contacts;
			for (int i = 0, cnt = contacts.Length; i < cnt; i++)
			{
				if (this.containedBodys.Contains(contacts[i].otherCollider.attachedRigidbody))
				{
					return true;
				}
			}

			return false;
		}

		private void OnCapAttached(AttachablePoint attachPoint, AttachableItem detachedItem)
		{
			this.SetEnableStateForAllContainedItems(false);
		}

		private void OnCapDetached(AttachablePoint attachPoint, AttachableItem detachedItem)
		{
			this.SetEnableStateForAllContainedItems(true);
		}

		private void OnShatter(ShatterOnCollision shatter)
		{
			this.SetEnableStateForAllContainedItems(true);
		}

		List<ContainedItem> containedItems = new List<ContainedItem>();
		List<Rigidbody> containedBodys = new List<Rigidbody>();

		private void OnTriggerEnter(Collider other)
		{
			Rigidbody body = other.attachedRigidbody;

			if (body != null)
			{
				this.AddBody(body);
			}
		}

		private void OnTriggerExit(Collider other)
		{
			// While the cap is on, exits are ignored, so items stay tracked and FixedUpdate can
			// pull them back.
			if (!this.capAttachPoint.IsOccupied)
			{
				Rigidbody body = other.attachedRigidbody;

				if (body != null)
				{
					this.RemoveBody(body);
				}
			}
		}

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.red;
			for (int i = 0, cnt = containedBodys.Count; i < cnt; i++)
			{
				Gizmos.DrawWireSphere(containedBodys[i].position, containedItems[i].Radius);
			}
		}

		private void FixedUpdate()
		{
			// Position correction runs only when the container is both held and capped.
			if (!isContainerCurrentlyHeld || !this.capAttachPoint.IsOccupied)
			{
				return;
			}
			
			for (int i = 0, cnt = containedBodys.Count; i < cnt; i++)
			{
				ContainedItem item = containedItems[i];
				Rigidbody body = item.Rigidbody;
				// A sphere of the item's radius overlapping any layer-22 collider counts as a
				// valid position.
				if (Physics.CheckSphere(body.position, item.Radius, ContainmentLayerMask))
				{
					// Saved in container-local space so the remembered spot moves along with the
					// container.
					item.lastGoodLocalPosition = transform.worldToLocalMatrix.MultiplyPoint(body.position);
				}
				else
				{	
					// Otherwise the body is put back at its last valid spot, given the container's
					// velocity so it does not trail behind, and its spin is stopped.
					body.position = transform.localToWorldMatrix.MultiplyPoint(item.lastGoodLocalPosition);
					body.velocity = this.containerRigidbody.velocity;
					body.angularVelocity = Vector3.zero;
				}
			}
		}

		private void AddBody(Rigidbody body)
		{
			// Bodies already tracked, or lacking a ContainedItem, are skipped, so each body
			// appears once.
			if (this.containedBodys.Contains(body) == false)
			{
				ContainedItem contained = body.GetComponent<ContainedItem>();
				if (contained != null)
				{
					this.containedBodys.Add(body);
					this.containedItems.Add(contained);
					if (contained.RigidbodyRemover != null)
					{
						// Subscribing lets the body be dropped from both lists when its rigidbody
						// is about to be removed.
						contained.RigidbodyRemover.OnRigidbodyWillBeRemoved += this.OnRigidbodyRemoverWillRemoveRigidbody;
					}
					// The entry point becomes the first valid position for FixedUpdate to fall
					// back to.
					contained.lastGoodLocalPosition = transform.worldToLocalMatrix.MultiplyPoint(body.position);
					// A newly entered item is enabled or disabled to match the cap's current
					// state.
					SetEnableStateForItem(contained, !this.capAttachPoint.IsOccupied);
				}
			}
		}

		private void RemoveBody(Rigidbody body)
		{
			int pos = this.containedBodys.IndexOf(body);
			if (pos > -1)
			{
				ContainedItem item = this.containedItems[pos];
				if (item.RigidbodyRemover != null) 
				{ 
					item.RigidbodyRemover.OnRigidbodyWillBeRemoved -= this.OnRigidbodyRemoverWillRemoveRigidbody; 
				}
				
				// Both lists are trimmed at the same index to keep them aligned.
				this.containedBodys.RemoveAt(pos);
				this.containedItems.RemoveAt(pos);
			}
		}

		private void SetEnableStateForItem(ContainedItem item, bool isEnabled)
		{
			if (item.PickupableItem != null)
			{
				item.PickupableItem.enabled = isEnabled;
			}
			if (item.EdibleItem != null)
			{
				item.EdibleItem.enabled = isEnabled;
			}
		}

		private void SetEnableStateForAllContainedItems(bool isEnabled)
		{
			for (int i = 0, cnt = this.containedBodys.Count; i < cnt; i++)
			{
				this.SetEnableStateForItem(this.containedItems[i], isEnabled);
			}
		}

		private IEnumerator DelayedItemSetup()
		{
			// Waits two frames before applying the enable state to the items tracked by then.
			yield return null;
			yield return null;
			SetEnableStateForAllContainedItems(!capAttachPoint.IsOccupied);
		}

		private void OnRigidbodyRemoverWillRemoveRigidbody(RigidbodyRemover remover)
		{
			int pos = this.containedBodys.IndexOf(remover.PrimaryRigidbody);
			// Logs the index before removal; it is -1 for an untracked body, in which case
			// RemoveBody does nothing.
			Debug.LogWarning("ICV: rigidbody will be removed from ("+pos+")");
			this.RemoveBody(remover.PrimaryRigidbody);
		}

		private void OnContainerGrabbed(GrabbableItem item)
		{
			this.isContainerCurrentlyHeld = true;
		}

		private void OnContainerReleased(GrabbableItem item)
		{
			this.isContainerCurrentlyHeld = false;
		}
	}
}
