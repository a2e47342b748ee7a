/*
 * Turns a carried ball into a spawned Youseeks. The ball is grabbed, and then either its trigger
 * enters or its collider hits an enabled YouseeksSurfaceSpawner. It then leaves the hand and
 * clones the box's preloaded Youseeks at floor height below the ball. The new Youseeks is
 * registered with the box, and the ball destroys itself. If a grabbed ball falls far below the
 * floor before spawning, it is removed.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Teleportation;

public class YouseeksBallController : MonoBehaviour
{
    [SerializeField] PickupableItem pickupable;

    [SerializeField] AudioSourceHelper teleportLorvevelAudioSource;
    [SerializeField] AudioClip teleportClip;
    [SerializeField] private WorldItemData worldItemData;
    [SerializeField] TriggerEvents triggerEvents;
    [SerializeField] CollisionEvents collisionEvents;

    /// <summary>
    /// hasBeenPickedUp is set by the grab event or the public setter and gates the collision path
    /// and the fall check; hasBeenSpawned is set only after a successful spawn and blocks any later
    /// spawn.
    /// </summary>
    private bool hasBeenPickedUp;
    private bool hasBeenSpawned;
    private GameObject youseeksHandObject;
    [SerializeField] UniqueObjectData youseeksBoxUniqueObject;
    private YouseeksBoxController youseeksBox;

    public bool HasBeenPickedUp
    {
        get { return hasBeenPickedUp; }
        set { hasBeenPickedUp = value; }
    }

    #region MonoBehaviour Functions
    private void OnEnable()
    {
        pickupable.OnGrabbed += Grabbed;
        triggerEvents.OnEnterTrigger += TriggerEvents_OnEnterTrigger;
        collisionEvents.OnEnterCollision += CollisionEvents_OnEnterCollision;
        // The box is looked up each time the ball is enabled; if none is found, SpawnYouseeks
        // still releases the ball from the hand but returns before spawning, so the ball survives
        // and can try again.
        youseeksBox = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<YouseeksBoxController>(youseeksBoxUniqueObject);
    }

    private void OnDisable()
    {
        pickupable.OnGrabbed -= Grabbed;
        triggerEvents.OnEnterTrigger -= TriggerEvents_OnEnterTrigger;
        collisionEvents.OnEnterCollision -= CollisionEvents_OnEnterCollision;
    }

    private void Update()
    {
        if (hasBeenPickedUp && !hasBeenSpawned)
        {
            if (transform.position.y <= 0.1f)
            {
                // The outer 0.1 check always holds once y is at or below -20, so only that deeper
                // threshold decides; the ball and its audio source object are both destroyed.
                if (transform.position.y <= -20.0f)
                {
                    Destroy(gameObject);
                    Destroy(teleportLorvevelAudioSource.gameObject);
                }
            }
        }
    } 
    #endregion

    private void TriggerEvents_OnEnterTrigger(Collider obj)
    {
        YouseeksSurfaceSpawner s = obj.GetComponent<YouseeksSurfaceSpawner>();
        // Unlike the collision path, trigger entry does not require the ball to have been grabbed;
        // a disabled spawner component is ignored.
        if (!hasBeenSpawned && s != null && s.enabled)
        {
            SpawnYouseeks();
        }
    }

    private void CollisionEvents_OnEnterCollision(Collision collision)
    {
        if (hasBeenPickedUp && !hasBeenSpawned)
        {
            YouseeksSurfaceSpawner s = collision.gameObject.GetComponent<YouseeksSurfaceSpawner>();
            if (s != null && s.enabled)
            {
                SpawnYouseeks();
            }
        }
    }

    private void SpawnYouseeks()
    {
        if(pickupable.IsCurrInHand)
        {
            pickupable.CurrInteractableHand.TryRelease(true, true);
        }

        // Without a box there is no preloaded copy to clone.
        if(youseeksBox == null)
        {
            return;
        }

        // Subtracting y along down drops the spawn point to the floor plane, e.g. a ball at (1,
        // 0.8, 2) spawns the Youseeks at (1, 0, 2), with no rotation.
        GameObject youseeks = Instantiate(youseeksBox.PreloadedYouseeksPrefab, transform.position + Vector3.down * transform.position.y, Quaternion.identity, this.GetTransientSceneRoot()) as GameObject;
        youseeks.SetActive(true);
        YouseeksController youseeksController = youseeks.GetComponent<YouseeksController>();
        youseeksBox.YouseeksSpawned(this, youseeksController);
        // Detaching the audio source while keeping its world position lets the teleport sound
        // outlive the ball destroyed below; it is removed after the clip length.
        teleportLorvevelAudioSource.transform.SetParent(this.GetTransientSceneRoot(), true);
        teleportLorvevelAudioSource.Play(teleportClip);

        // Set before the deferred Destroy, so a further trigger or collision arriving before the
        // object is removed cannot spawn a second Youseeks.
        hasBeenSpawned = true;
        WorldEventsManager.Instance.EventOccurredSingleItem(worldItemData, "ACTIVATED");

        if (youseeksHandObject != null)
            youseeksController.SetHandObject(youseeksHandObject);

        Destroy(gameObject);
        Destroy(teleportLorvevelAudioSource.gameObject, teleportClip.length);
    }

    private void Grabbed(GrabbableItem grabbable)
    {
        hasBeenPickedUp = true;
    }

    public void SetYouseeksHandObject(GameObject handObject)
    {
        // The hand object is parented to the ball and hidden; SpawnYouseeks later hands it to the
        // new Youseeks, which reactivates it.
        youseeksHandObject = handObject;
        youseeksHandObject.transform.parent = this.transform;
        youseeksHandObject.SetActive(false);
    }
}
