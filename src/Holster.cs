/*
 * Keeps one spawned item docked at the spawner: it starts kinematic, grabbing it turns the
 * highlight on, and an item with matching data entering the trigger pulls the docked item from the
 * hand and re-docks it. If the spawned item is destroyed, Update spawns a replacement.
 */
using UnityEngine;

using LanlaLin;

public class Holster : MonoBehaviour {

	//This script handles retreiving items from the holster.

	[SerializeField]
    private GameObject highlightObject;

    [SerializeField]
    private WorldItemData holsteredItemsItemData; //initial data collider that returns the holstered object

    [SerializeField]
    private BasePrefabSpawner spawner;
    /// <summary>
    /// References to the current spawned item; replaced whenever a new one is spawned.
    /// </summary>
    private GameObject holsteredItem;
    private GrabbableItem grabbable;
    private Rigidbody rb;

    //state
    private bool isHolstered;

    // MonoBehaviour Functions
    private void Awake()
    {
        // Spawned in Awake, so the spawner must be ready by then.
        SpawnItemHolstered();
    }

    // Custom Functions

    private void SpawnItemHolstered()
    {
        holsteredItem = spawner.SpawnPrefab();
        grabbable = holsteredItem.GetComponent<GrabbableItem>();
        // Each spawn subscribes its own item; OnDisable unsubscribes only the current one.
        grabbable.OnGrabbed += ObjectPickedUp;
        rb = holsteredItem.GetComponent<Rigidbody>();
        rb.isKinematic = true;
        highlightObject.SetActive(false);
        isHolstered = true;
    }

    private void OnDisable()
    {
        grabbable.OnGrabbed -= ObjectPickedUp;
    }

    private void Update()
    {
        
        
        // Unity's null check is true once the spawned item is destroyed, so a fresh one is spawned
        // on the next Update.
        if(holsteredItem == null)
        {
            Debug.Log("Holster Item Was Destroyed - Creatign A New One");
            SpawnItemHolstered();
        }
    }

    private void ObjectPickedUp(GrabbableItem item)
    {
        highlightObject.SetActive(true);
        isHolstered = false;
    }

    private void OnTriggerEnter(Collider col)
    {
        // Entries are ignored while the item is docked, such as the docked item sitting in the
        // trigger itself.
        if (isHolstered)
            return;

        Rigidbody rb = col.attachedRigidbody;

        if (!rb)
            return;

        WorldItem item = rb.GetComponent<WorldItem>();

        if (item == null)
            return;

        // Matched by item data, not by reference, and the re-docked object is always the current
        // spawned item.
        if (item.Data == holsteredItemsItemData)
        {
            ObjectReturned(); 
        }
    }

    private void ObjectReturned()
    {
        Debug.Log("Tried to break item from hand");

        if(grabbable.CurrInteractableHand == null)
        {
            Debug.LogError("This should never happen");
            return;
        }

        InteractionHandController hand = grabbable.CurrInteractableHand;
        // Release happens before the move, so the hand no longer holds the item when it is placed
        // back at the spawner's pose.
        hand.TryRelease(true, true);
        hand.ManuallyReleaseJoint();

        holsteredItem.transform.position = spawner.transform.position;
        holsteredItem.transform.rotation = spawner.transform.rotation;
        highlightObject.SetActive(false);
        // Kinematic again so the docked item stays at the spawn pose.
        rb.isKinematic = true;
        isHolstered = true;
    }

}
