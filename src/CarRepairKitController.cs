/*
 * Hides certain items in a kit's tray while its slider is locked at the lower position, and brings
 * them back when the slider unlocks. Start waits one frame before checking the initial lock.
 * SetContentsActive handles both directions, and disabledItems holds the hidden objects from a
 * lock until the next unlock.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using LanlaLin;

public class CarRepairKitController : MonoBehaviour
{
	[SerializeField]
	private GrabbableSlider slider;

	[SerializeField]
	private ItemCollectionZone collectionZone;

	/// <summary>
	/// Only the disable branch fills this list. The enable branch clears it after restoring every
	/// entry, so each lock and unlock cycle starts from an empty list.
	/// </summary>
	private List<GameObject> disabledItems = new List<GameObject>();

	[Tooltip("Used to ensure only the important item datas are disabled")]
	[SerializeField]
	private List<WorldItemData> validItemDatas = new List<WorldItemData>();

	private IEnumerator Start()
	{
		slider.OnLowerUnlocked += Slider_OnLowerUnlock;
		slider.OnLowerLocked += Slider_OnLowerLocked;

		yield return null;

		if (slider.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Lower)
			SetContentsActive(false);
	}

	private void OnDestroy()
	{
		slider.OnLowerUnlocked -= Slider_OnLowerUnlock;
		slider.OnLowerLocked -= Slider_OnLowerLocked;
	}

	private void Slider_OnLowerUnlock(GrabbableSlider grabbableSlider)
	{
		SetContentsActive(true);
	}

	private void Slider_OnLowerLocked(GrabbableSlider arg1, bool arg2)
	{
		SetContentsActive(false);
	}

	private void SetContentsActive(bool enabled)
	{
		if (enabled)
		{
			// Re-enable previously disabled world items
			Transform transientSceneRoot = this.GetTransientSceneRoot();
			for (int i = 0; i < disabledItems.Count; i++)
			{
				disabledItems[i].gameObject.SetActive(true);
				// The parent is changed after activation, so restored items leave the kit's
				// hierarchy and stop following its transform.
				disabledItems[i].transform.parent = transientSceneRoot;
			}
			
			disabledItems.Clear();
		}
		else
		{
			// Disable all world items in tray and replace the transform to be neatly stored
			for (int i = 0; i < collectionZone.ItemsInCollection.Count; i++)
			{
				PickupableItem item = collectionZone.ItemsInCollection[i];
				WorldItem worldItem = item != null ? item.GetComponent<WorldItem>() : null;

				// Skip missing items and the kit itself
				if (item == null || item.transform == this.transform)
					continue;

				// Items without a WorldItem, or whose data is not in validItemDatas, stay in the
				// tray as they are: they are not reparented or hidden.
				if (worldItem && validItemDatas.Contains(worldItem.Data))
				{
					item.transform.parent = this.transform;
					item.gameObject.SetActive(false);
					disabledItems.Add(item.gameObject);
				}
			}
		}
	}
}
