/*
 * Turns a package into its content prefab, spawned at the package's position and rotation under
 * the same parent, after which the package destroys itself. Opening starts either when any body
 * part enters the detection zone, or when the package is grabbed and still held one second later.
 * isPackageInProcessOfOpening stops the two paths from both running. With
 * triggerEnabledUnpackaging set, the pickup component is disabled in Awake.
 */
using UnityEngine;
using System.Collections;
using LanlaLin;

public class DeliveryPackage : MonoBehaviour {

    [SerializeField]
    private PickupableItem pickupableItem;
    [SerializeField]
    private GameObject packageItemPrefab;
    [SerializeField]
    private Collider packageCollider;
    [SerializeField]
    private Collider interactableCollider;
    [SerializeField]
    private bool supportsRegrab;
    [SerializeField]
    private bool triggerEnabledUnpackaging;
    [SerializeField]
    private BodyPartDetectionZone bodyPartDetectionZone;

    /// <summary>
    /// Set when either opening coroutine starts. It is cleared only when a grab ends before the
    /// one-second check, so the package can be opened again later.
    /// </summary>
    bool isPackageInProcessOfOpening = false;

    private void Awake()
    {
        if(triggerEnabledUnpackaging)
        {
            pickupableItem.enabled = false;
        }
    }

    private void OnEnable()
    {
        pickupableItem.OnGrabbed += ItemGrabbed;
        bodyPartDetectionZone.OnAnyPartEntered += BodyPartDetectionZone_OnAnyPartEntered;
    }

    private void OnDisable()
    {
        pickupableItem.OnGrabbed -= ItemGrabbed;
        bodyPartDetectionZone.OnAnyPartEntered -= BodyPartDetectionZone_OnAnyPartEntered;
    }

    private void BodyPartDetectionZone_OnAnyPartEntered(BodyPartDetectionZone zone)
    {
        if(!isPackageInProcessOfOpening)
        {
            StartCoroutine(WaitAndAutoOpenTrigger());
        }
    }

    private IEnumerator WaitAndAutoOpenTrigger()
    {
        isPackageInProcessOfOpening = true;
        // The package collider is turned off before the content appears at the same spot, and the
        // package is destroyed one frame later.
        packageCollider.enabled = false;
        Instantiate(packageItemPrefab, this.transform.position, this.transform.rotation, this.transform.parent);

        yield return null;

        Destroy(gameObject);
    }

    public void SetPackageItemPrefab(GameObject prefab)
    {
        packageItemPrefab = prefab;
    }

    private void ItemGrabbed(GrabbableItem item)
    {
        if(!isPackageInProcessOfOpening)
        StartCoroutine(WaitAndAutoOpenGrabbed());
    }

    IEnumerator WaitAndAutoOpenGrabbed()
    {
            isPackageInProcessOfOpening = true;
            // Keeps the hand from the moment of the grab, so the content can be handed to that
            // same hand after the package is released.
            InteractionHandController heldInteractionHandController = pickupableItem.CurrInteractableHand;

            yield return null;

            yield return new WaitForSeconds(1f);


            // Letting go within the second cancels the opening and clears the flag, so a later
            // grab starts the wait again.
            if (pickupableItem.IsCurrInHand)
            {
                pickupableItem.CurrInteractableHand.TryRelease();
                interactableCollider.enabled = false;
                pickupableItem.enabled = false;
            }
            else
            {
                isPackageInProcessOfOpening = false;
            yield break;
            }

            yield return null;

            packageCollider.enabled = false;
            GameObject newItem = Instantiate(packageItemPrefab, this.transform.position, this.transform.rotation, this.transform.parent) as GameObject;
            if ((newItem != null))
            {
                PickupableItem newPickupable = newItem.GetComponent<PickupableItem>();
                // Puts the content in the hand only when supportsRegrab is set and that hand holds
                // nothing. For example, the hand released the package above and grabbed nothing
                // else in the frames between.
                if ((newPickupable != null) && (heldInteractionHandController != null) && !heldInteractionHandController.IsGrabbableCurrInHand)
                {
                if(supportsRegrab)
                    heldInteractionHandController.ReGrabGrabbable(newPickupable);
                }
            }

            yield return null;

            Destroy(gameObject);
    }
}
