/*
 * Vacuums items that enter a collection zone. Each eligible item is released from the hand, frozen
 * and moved to the transient scene root, then pulled toward destroyPoint while shrinking, and
 * finally destroyed. An item is skipped if it lacks a WorldItem, matches an ignore entry or is
 * already being vacuumed. OnItemEnteredVacuum fires when the pull begins, and OnItemVacuumed fires
 * just before destruction, while the object still exists.
 */
using LanlaLin;
using LanlaLin.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VacuumZoneController : MonoBehaviour
{
    public event Action<VacuumZoneController, PickupableItem> OnItemVacuumed;
    public event Action<VacuumZoneController, PickupableItem> OnItemEnteredVacuum;

    [SerializeField]
    private ItemCollectionZone destroyRegion;

    [SerializeField]
    private Transform destroyPoint;

    [SerializeField]
    private float destroyDuration = 0.3f;

    [SerializeField]
    private AudioClip destroySound;

    [SerializeField]
    private ParticleSystem destroyParticle;

    [SerializeField]
    private WorldItemData[] ignoreItems;

    /// <summary>
    /// Items currently in DestroyObjectAsync; this list prevents a second coroutine from starting
    /// for the same item.
    /// </summary>
    private List<PickupableItem> itemsBeingDestroyed = new List<PickupableItem>();

    private void OnEnable()
    {
        destroyRegion.OnItemsInCollectionAdded += ItemsInCollectionAdded;
    }

    private void OnDisable()
    {
        destroyRegion.OnItemsInCollectionAdded -= ItemsInCollectionAdded;
    }

    public void ItemsInCollectionAdded(ItemCollectionZone zone, PickupableItem pickupable)
    {
        VacuumItem(pickupable);
    }

    private void VacuumItem(PickupableItem pickupable)
    {
        WorldItem wi = pickupable.GetComponent<WorldItem>();
        if (wi != null && CheckIfValidID(wi.Data) && !itemsBeingDestroyed.Contains(pickupable))
        {
            if (pickupable.IsCurrInHand)
            {
                pickupable.CurrInteractableHand.TryRelease(true, true);
            }

            // Disabling the pickup and making every child rigidbody kinematic leaves the coroutine
            // solely in control of the transform.
            pickupable.enabled = false;

            Rigidbody[] childRbs = pickupable.GetComponentsInChildren<Rigidbody>();
            for (int i = 0; i < childRbs.Length; i++)
            {
                childRbs[i].isKinematic = true;
            }

            pickupable.transform.parent = pickupable.GetTransientSceneRoot();

            if (OnItemEnteredVacuum != null)
            {
                Debug.Log("Calling item added to vacuum: " + pickupable.name);
                OnItemEnteredVacuum(this, pickupable);
            }

            StartCoroutine(DestroyObjectAsync(pickupable));
        }
    }

    private IEnumerator DestroyObjectAsync(PickupableItem pickupable)
    {
        // StartCoroutine runs this method up to its first yield, so the entry exists before
        // VacuumItem returns.
        itemsBeingDestroyed.Add(pickupable);

        Transform tr = pickupable.transform;

        if (destroySound != null)
        {
            AudioManager.Instance.Play(destroySound, destroyPoint.position);
        }

        Vector3 startPos = tr.position;

        float destroyTime = 0;
        float progress = 0;
        // Linear pull and shrink: with destroyDuration 0.3, at 0.15 s the progress is 0.5 and the
        // scale 0.505. The loop stops early if the item is destroyed elsewhere.
        while (destroyTime < destroyDuration && pickupable != null)
        {
            progress = destroyTime / destroyDuration;
            tr.position = Vector3.Lerp(startPos, destroyPoint.position, progress);
            tr.localScale = Vector3.one * (Mathf.Lerp(1f, 0.01f, progress));

            destroyTime += Time.deltaTime;
            yield return null;
        }

        if (pickupable == null)
        {
            yield break;
        }

        if (OnItemVacuumed != null)
        {
            // Raised before Destroy so that listeners receive a live object.
            OnItemVacuumed(this, pickupable);
        }

        itemsBeingDestroyed.Remove(pickupable);

        Destroy(pickupable.gameObject);

        if (destroyParticle != null)
        {
            destroyParticle.Play();
        }
        yield break;
    }

    /// <summary>
    /// With an empty ignore list, every item passes.
    /// </summary>
    private bool CheckIfValidID(WorldItemData data)
    {
        for (int i = 0; i < ignoreItems.Length; i++)
        {
            if (data == ignoreItems[i])
            {
                return false;
            }
        }

        return true;
    }
}
