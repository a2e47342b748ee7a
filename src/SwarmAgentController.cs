/*
 * A single swarm agent's wander, chase and absorb cycle, run as coroutines driven by one state
 * field. SetBounds starts it: after a random delay it enters Idling. SetState records the new
 * state and launches that state's coroutine; each looping coroutine runs only while the state
 * still matches, so a switch ends the old one after its current frame. When the collection zone
 * reports an active item carrying a CellPartController, the agent raises OnAbsorbedDesiredObject,
 * pulls the item in over 0.75 seconds, destroys it, then returns to where it started before idling
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwarmAgentController : MonoBehaviour
{
    public enum AgentState
    {
        Spawning,
        Idling,
        Chasing,
        Absorbing,
        Returning,
    }

    [SerializeField]
    private LanlaLin.ItemCollectionZone itemCollectionZone;

    [SerializeField]
    private GameObject scaleContainer;

    private AgentState currentState;

    private Bounds bounds;
    public event System.Action<SwarmAgentController, LanlaLin.PickupableItem> OnAbsorbedDesiredObject;

    /// <summary>
    /// Captured in Start; the swarm controller spawns agents at its own transform, so this is that
    /// spawn point.
    /// </summary>
    private Vector3 startingLocation;

    private float baseMoveSpeed = 0.75f;

    private LanlaLin.PickupableItem targetItem;

    private bool hasAbsorbedItem = false;

    private LanlaLin.PickupableItem pickupableToAbsorb = null;

    [SerializeField]
    private Material agentMaterial;

    [SerializeField]
    private Animation agentAnimation;
    [SerializeField]
    private AnimationClip moveClip;
    [SerializeField]
    private AnimationClip absorbClip;

    public bool HasTargetItem
    {
        get { return targetItem != null; }
    }

    public bool HasAbsorbedItem
    {
        get { return hasAbsorbedItem; }
    }

    private void Start()
    {
        startingLocation = transform.position;
    }

    private void OnEnable()
    {
        // Subscribed only while enabled, and removed in OnDisable, so a disabled agent ignores
        // zone events.
        itemCollectionZone.OnItemsInCollectionAdded += ItemEnteredCollectionZone;
    }
    
    private void OnDisable()
    {
        itemCollectionZone.OnItemsInCollectionAdded -= ItemEnteredCollectionZone;
    }

    #region State Machine
    public void SetState(AgentState newState)
    {
        // Repeating the current state is ignored, which stops a second coroutine for the same
        // state. Spawning has no coroutine.
        if (currentState == newState)
        {
            return;
        }

        currentState = newState;

        if (currentState == AgentState.Idling)
        {
            StartCoroutine(OnIdling());
        }
        else if (currentState == AgentState.Chasing)
        {
            StartCoroutine(OnChasing());
        }
        else if (currentState == AgentState.Absorbing)
        {
            StartCoroutine(OnAbsorbing());
        }
        else if (currentState == AgentState.Returning)
        {
            StartCoroutine(OnReturning());
        }
    }

    /// <summary>
    /// Pick a random destination, pick a new one when you get there.
    /// If a target is selected, begin chasing that target
    /// </summary>
    /// <returns></returns>
    private IEnumerator OnIdling()
    {
        // Starting at the current position makes the first MoveToward succeed at once, so a random
        // point is chosen on the first frame.
        Vector3 nextDestination = transform.position;

        PlayMoveAnim();

        while (currentState == AgentState.Idling)
        {
            if (MoveToward(nextDestination))
            {
                nextDestination = GetRandomLocationInBounds();
            }

            // Switching here ends this loop on its next check, after the yield.
            if (HasTargetItem)
            {
                SetState(AgentState.Chasing);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Chase until you catch it...
    /// (or the target no longer exists) return to idle
    /// </summary>
    /// <returns></returns>
    private IEnumerator OnChasing()
    {
        PlayMoveAnim();

        while (currentState == AgentState.Chasing)
        {
            if (HasTargetItem)
            {
                // Chasing follows the item but never absorbs it itself; absorption happens only
                // through the collection zone event.
                MoveToward(targetItem.transform.position, 2.5f);
            }
            else
            {
                SetState(AgentState.Idling);
            }
            
            yield return null;
        }
    }

    /// <summary>
    /// On receiving target item, disable active physics and begin
    /// scaling the item down to the the center of the microorganism.
    /// </summary>
    /// <returns></returns>
    private IEnumerator OnAbsorbing()
    {
        // With nothing to absorb the agent falls back to wandering.
        if (pickupableToAbsorb == null)
        {
            SetState(AgentState.Idling);
            yield break;
        }

        // Release the object from the player's hand
        if (pickupableToAbsorb.IsCurrInHand)
        {
            pickupableToAbsorb.CurrInteractableHand.TryRelease(true, true);
        }

        // Disable all physics
        foreach (Rigidbody rb in pickupableToAbsorb.GetComponentsInChildren<Rigidbody>())
        {
            // Kinematic bodies stop physics from fighting the position and scale changes below.
            rb.isKinematic = true;
        }

        // Disable pickupable item to prevent player from grabbing again
        pickupableToAbsorb.enabled = false;

        PlayAbsorbAnim();

        float absorbTime = 0;
        float absorbDuration = 0.75f;

        Vector3 startingPos = pickupableToAbsorb.transform.position;

        // Progress runs from 0 toward 1 without reaching it; at 0.5 the item is halfway to the
        // agent and scaled to 0.55, whatever its original scale.
        while (absorbTime < absorbDuration)
        {
            float progress = absorbTime / absorbDuration;

            // Lerp position
            pickupableToAbsorb.transform.position = Vector3.Lerp(startingPos, transform.position, progress);

            // Lerp scale
            pickupableToAbsorb.transform.localScale = Vector3.one * Mathf.Lerp(1, 0.1f, progress);

            absorbTime += Time.deltaTime;

            yield return null;
        }

        // Get the world item asset (if the pickup is a world item) and send DESTROYED event
        LanlaLin.WorldItem worldItem = pickupableToAbsorb.GetComponent<LanlaLin.WorldItem>();
        if (worldItem != null)
        {
            // The DESTROYED event is sent before the object is destroyed.
            LanlaLin.WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "DESTROYED");
        }

        Destroy(pickupableToAbsorb.gameObject);
        SetState(AgentState.Returning);
    }

    /// <summary>
    /// Return to origin
    /// Re-enable item collections on resuming idle
    /// </summary>
    /// <returns></returns>
    private IEnumerator OnReturning()
    {
        PlayMoveAnim();

        while (currentState == AgentState.Returning)
        {
            // The zone is re-enabled only on arrival, so no new item is absorbed on the way back.
            if (MoveToward(startingLocation, 2.5f))
            {
                itemCollectionZone.enabled = true;
                SetState(AgentState.Idling);
            }

            yield return null;
        }
    }
    #endregion

    #region CallsFromState
    /// <summary>
    /// Lerping by a frame-sized fraction moves a share of the remaining distance, slowing near the
    /// goal; with speed 0.75, multiplier 2.5 and 1/60 s frames it closes about 3% per frame.
    /// Arrival means within 0.04 units.
    /// </summary>
    private bool MoveToward(Vector3 destination, float speedMultiplier = 1)
    {
        if (Vector3.Distance(transform.position, destination) < 0.04f)
        {
            return true;
        }

        transform.position = Vector3.Lerp(transform.position, destination, Time.deltaTime * baseMoveSpeed * speedMultiplier);
        return false;
    }

    private void ItemEnteredCollectionZone(LanlaLin.ItemCollectionZone zone, LanlaLin.PickupableItem item)
    {
        // Confirm that the item is active
        // Confirm that the target is what it wants
        if (item.isActiveAndEnabled && item.GetComponent<CellPartController>() != null)
        {
            pickupableToAbsorb = item;
            // Setting this makes the swarm controller skip this agent when it hands out targets.
            hasAbsorbedItem = true;
            itemCollectionZone.enabled = false;

            if (OnAbsorbedDesiredObject != null)
            {
                // The swarm controller handles this by removing the item from its list and
                // clearing the target of every agent chasing it.
                OnAbsorbedDesiredObject(this, item);
            }
            SetState(AgentState.Absorbing);
        }
    }

    private Vector3 GetRandomLocationInBounds()
    {
        // Each axis is the centre plus a random offset within the half-size, giving a point inside
        // the box.
        return new Vector3(
            bounds.center.x + Random.Range(-bounds.extents.x, bounds.extents.x),
            bounds.center.y + Random.Range(-bounds.extents.y, bounds.extents.y),
            bounds.center.z + Random.Range(-bounds.extents.z, bounds.extents.z));
    }
    #endregion

    #region Setters
    /// <summary>
    /// Set the dimensional boundaries of this agent
    /// Kick off its movement
    /// </summary>
    /// <param name="newBounds"></param>
    public void SetBounds(Bounds newBounds)
    {
        // Without this call the agent never leaves its initial state, since the movement cycle
        // starts only here.
        bounds = newBounds;

        // Start the agent cycle
        StartCoroutine(BeginMovementAtRandom());
    }

    private IEnumerator BeginMovementAtRandom()
    {
        // A delay of 0 to 2 seconds staggers agents spawned together.
        yield return new WaitForSeconds(Random.Range(0, 2.0f));
        SetState(AgentState.Idling);
    }

    public void SetTargetItem(LanlaLin.PickupableItem item)
    {
        // Passing null clears the target, which sends a chasing agent back to Idling.
        targetItem = item;
    }
    #endregion

    #region Getters
    public LanlaLin.PickupableItem GetTargetItem()
    {
        return targetItem;
    }
    #endregion

    #region Animation
    private void PlayMoveAnim()
    {
        agentAnimation.clip = moveClip;
        agentAnimation.Play();
    }

    private void PlayAbsorbAnim()
    {
        agentAnimation.clip = absorbClip;
        agentAnimation.Play();
    }
    #endregion
}
