/*
 * Runs a washing machine in the scene by listening to an item collection zone, a fluid particle
 * zone, a door hinge and push buttons, and reporting what happens to the world events manager as
 * string-keyed events. A button press starts a cycle only while the door is closed. The cycle is a
 * coroutine that blocks grabbing the door, marks laundry wet, shakes a transform, loops the wash
 * audio and drains the fluid container, then plays an end clip. Once omega detergent fluid
 * arrives, every non-clean laundry item inside or added later is set clean with a poof instead.
 * The hinge, button and zone callbacks share the doorClosed, isRunning and egg state.
 */
using LanlaLin;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WashingMachineController : MonoBehaviour
{
    public enum ButtonState
    {
        Locked,
        Unlocked
    }

    [SerializeField]
    private WorldItem worldItem;

    [SerializeField]
    private ItemCollectionZone itemCollectionZone;

    [SerializeField]
    private ParticleCollectionZone fluidCollectionZone;

    [SerializeField]
    private FluidContainerController fluidContainer;

    [SerializeField]
    private PushableButton[] buttons;

    [SerializeField]
    private WorldItemData omegaDetergent;

    [SerializeField]
    private ParticleSystem omegaContainerEffect;

    [SerializeField]
    private PoofController poofControl;

    /// <summary>
    /// Set by StartWashing and cleared by StopWashing; it keeps a second cycle from starting while
    /// ShakeRoutine runs.
    /// </summary>
    private bool isRunning;
    /// <summary>
    /// Handle of the running ShakeRoutine, kept so CloseAndDeleteContents can stop the cycle
    /// midway.
    /// </summary>
    private Coroutine shakeRoutine;

    [SerializeField]
    private float worldItem_HeatedToDegrees = 100.0f;

    private bool hasOmegaDetergent;

    /// <summary>
    /// Changed at runtime: each washed item whose data is listed is removed, and emptying the list
    /// turns on the alternate shake duration.
    /// </summary>
    [SerializeField]
    private List<WorldItemData> worldItemsRequiredToCompleteIntro;

    [SerializeField, Header("WasherDoor")]
    private bool doorClosed;
    [SerializeField]
    private GrabbableHinge doorHinge;

    [SerializeField]
    private Collider stopPushingLaundryThrough;

    [SerializeField, Header("Shake")]
    private bool doShake;

    public bool useAlternateShakeDuration;

    [SerializeField]
    private float shakeDuration = 1.0f;

    [SerializeField, Tooltip("How long to shake in special circumstances (i.e. after finishing the intro)")]
    private float alternateShakeDuration = 5.0f;

    [SerializeField]
    private Transform shakeTransform;
    // for audio

    [SerializeField, Header("Audio")]
    private LanlaLin.Audio.AudioSourceHelper lorvevelAudioSource;

    [SerializeField]
    private AudioClip washClip;

    [SerializeField]
    private AudioClip washEndClip;

    [SerializeField]
    private AudioClip credits;

    private SpacePetEggController egg;   // the egg inside, if one exists

    public GrabbableHinge DoorHinge
    {
        get
        {
            return doorHinge;
        }
    }

    /// <summary>
    /// OnDisable removes exactly these handlers, so a disabled washer reacts to no zone, hinge or
    /// button events.
    /// </summary>
    private void OnEnable()
    {
        itemCollectionZone.OnItemsInCollectionAdded += ItemAdded;
        itemCollectionZone.OnItemsInCollectionRemoved += ItemRemoved;
        fluidCollectionZone.OnParticleIsCollecting += FluidAdded;

        doorHinge.OnHingeActivated += DoorOpened;
        doorHinge.OnHingeReset += DoorClosed;

        for (int i = 0; i < buttons.Length; ++i)
        {
            buttons[i].OnButtonPushed += ButtonPressed;
        }
    }

    private void OnDisable()
    {
        itemCollectionZone.OnItemsInCollectionAdded -= ItemAdded;
        itemCollectionZone.OnItemsInCollectionRemoved -= ItemRemoved;
        fluidCollectionZone.OnParticleIsCollecting -= FluidAdded;
        doorHinge.OnHingeActivated -= DoorOpened;
        doorHinge.OnHingeReset -= DoorClosed;
        for (int i = 0; i < buttons.Length; ++i)
        {
            buttons[i].OnButtonPushed -= ButtonPressed;
        }
    }

    private void Start()
    {
        doorClosed = doorHinge.IsUpperLocked; // for the default state, it has to be locked
    }

    private void Update()
    {
        // The blocking collider is on only while the door is closed and not held, and off whenever
        // the door is open or in hand; the comparison writes enabled only when it changes.
        if (stopPushingLaundryThrough.enabled != (!doorHinge.Grabbable.IsCurrInHand && doorClosed))
        {
            stopPushingLaundryThrough.enabled = !doorHinge.Grabbable.IsCurrInHand && doorClosed;
        }
    }

    private void ItemAdded(ItemCollectionZone zone, PickupableItem item)
    {
        WorldItem worldItem_item = item.InteractableItem.WorldItem;
        LaundryItem laundryItem = item.GetComponent<LaundryItem>();
        // Only items with both a WorldItem and a LaundryItem count as laundry; other items still
        // reach the egg lookup below.
        if (worldItem_item && laundryItem)
        {

			// if the omega soap is in the machine, put this in clean
			if (hasOmegaDetergent && laundryItem.state != LaundryState.Clean)
            {
				laundryItem.ChangeState(LaundryState.Clean, true);
				poofControl.createPoof(laundryItem.transform.position);
                WorldEventsManager.Instance.EventOccurredNoItem("OMEGA_WASHED");
			}

			// Reports the item's data applied to the washer's data under ADDED_TO, whether or not
			// the item was just cleaned.
			WorldEventsManager.Instance.EventOccurredItemAppliedToItem(worldItem_item.Data, worldItem.Data, "ADDED_TO");

        }

        // Runs for every added item, so egg becomes that item's SpacePetEggController, or null
        // when it has none.
        egg = item.GetComponent<SpacePetEggController>();
    }

    private void ItemRemoved(ItemCollectionZone zone, PickupableItem item)
    {
        // Read from the item itself: an item destroyed inside (CloseAndDeleteContents) leaves as well.
        WorldItem worldItem_item = item.GetComponent<WorldItem>();
        LaundryItem laundryItem = item.GetComponent<LaundryItem>();
        if (worldItem_item && laundryItem)
        {
            WorldEventsManager.Instance.EventOccurredItemAppliedToItem(worldItem_item.Data, worldItem.Data, "REMOVED_FROM");
        }
        // Cleared on any removal, whether or not the removed item was the egg.
        egg = null;
    }

    private void FluidAdded(ParticleCollectionZone zone, WorldItemData fluid, float volume)
    {
        // Only the first omega detergent particle does anything; later particles and all other
        // fluids are ignored here.
        if (!hasOmegaDetergent && fluid == omegaDetergent)
        {
			hasOmegaDetergent = true; // you cannot change your mind about this!

			WorldEventsManager.Instance.EventOccurredItemAppliedToItem(fluid, worldItem.Data, "ADDED_TO");

            // The effect is activated and started only if needed, so a playing effect is not
            // restarted.
            if (!omegaContainerEffect.gameObject.activeInHierarchy)
            {
                omegaContainerEffect.gameObject.SetActive(true);
            }
            
            if (!omegaContainerEffect.isPlaying)
            {
                omegaContainerEffect.Play();
            }

			// if anything is already in the washer, make it all clean instantly
			for (int i = 0; i < itemCollectionZone.ItemsInCollection.Count; i++)
            {
				// Null entries are skipped. Example: with two dirty items and one clean item
				// inside, this gives two poofs and two OMEGA_WASHED events.
				if (itemCollectionZone.ItemsInCollection[i] == null)
					continue;
				LaundryItem laundryItem = itemCollectionZone.ItemsInCollection[i].GetComponent<LaundryItem>();
				if (laundryItem && laundryItem.state != LaundryState.Clean)
				{
					laundryItem.ChangeState(LaundryState.Clean, true);
					poofControl.createPoof(laundryItem.transform.position);
                    WorldEventsManager.Instance.EventOccurredNoItem("OMEGA_WASHED");
				}
			}
        }
    }

    /// <summary>
    /// Locked makes each button's Rigidbody kinematic and disables its PushableButton component,
    /// and Unlocked reverses both; every button needs a Rigidbody.
    /// </summary>
    public void SetButtonState(ButtonState targetState)
    {
        for (int i = 0; i < buttons.Length; ++i)
        {
            buttons[i].GetComponent<Rigidbody>().isKinematic = targetState == ButtonState.Locked ? true : false;
            buttons[i].enabled = !(targetState == ButtonState.Locked) ? true : false;
        }
    }

    public void ButtonPressed(PushableButton button)
    {
        // A press during a cycle is ignored, and with the door open StartWashing does nothing
        // either.
        if (!isRunning)
        {
            StartWashing();
        }
    }

    private void StartWashing()
    {
        if (doorClosed && !isRunning)
        {
            isRunning = true;

            WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "ACTIVATED");

            // Every non-null item inside raises WASHED with its data, whether it is laundry or
            // not.
            for (int i = 0; i < itemCollectionZone.ItemsInCollection.Count; i++)
            {
                if (itemCollectionZone.ItemsInCollection[i] == null)
                    continue;
                WorldEventsManager.Instance.EventOccurredSingleItem(itemCollectionZone.ItemsInCollection[i].InteractableItem.WorldItemData, "WASHED");
                // List.Remove drops one matching entry, so a duplicated entry needs as many
                // washes. Example: with two listed items, washing one leaves one; washing the
                // other empties the list and sets the flag, which ShakeRoutine then reads for this
                // cycle. StartWashing never clears the flag.
                if (worldItemsRequiredToCompleteIntro.Contains(itemCollectionZone.ItemsInCollection[i].InteractableItem.WorldItemData))
                {
                    worldItemsRequiredToCompleteIntro.Remove(itemCollectionZone.ItemsInCollection[i].InteractableItem.WorldItemData);
                    if (worldItemsRequiredToCompleteIntro.Count == 0)
                    {
                        useAlternateShakeDuration = true;
                    }
                }
            }

            lorvevelAudioSource.UnityAudioSource.loop = false;
            shakeRoutine = StartCoroutine(ShakeRoutine());
        }
    }

    private IEnumerator ShakeRoutine()
    {
		// The door stays ungrabbable for the whole cycle until the end below or
		// CloseAndDeleteContents turns grabbing back on.
		doorHinge.Grabbable.enabled = false;

		for (int i = 0; i < itemCollectionZone.ItemsInCollection.Count; i++)
		{
			if (itemCollectionZone.ItemsInCollection[i] == null)
				continue;
            // Each item is reported as heated to worldItem_HeatedToDegrees, which is 100 by
            // default.
            WorldEventsManager.Instance.EventOccurredSingleItemWithAmount(itemCollectionZone.ItemsInCollection[i].InteractableItem.WorldItemData, "HEATED_TO_DEGREES", worldItem_HeatedToDegrees);

			LaundryItem laundryItem = itemCollectionZone.ItemsInCollection[i].GetComponent<LaundryItem>();
			// With omega detergent present, laundry stays clean instead of turning wet.
			if (laundryItem && !hasOmegaDetergent)
			{
				laundryItem.ChangeState(LaundryState.Wet, false);
			}
		}

		float time = 0;

        float initShakeX = shakeTransform.localPosition.x;
        float newShakeX = initShakeX;

		// start our audio

		lorvevelAudioSource.UnityAudioSource.loop = true;
		lorvevelAudioSource.Play(washClip);


		// The duration is fixed here, so changing the flag midway does not affect this cycle.
		float duration = useAlternateShakeDuration ? alternateShakeDuration : shakeDuration;
		while (time < duration)
        {
            // Oscillates ±0.005 around the starting x with a period of about 0.063 s (2π/100).
            newShakeX = initShakeX + (Mathf.Sin(time * 100.0f) / 200.0f);
            if (doShake)
            {
                shakeTransform.localPosition = new Vector3(newShakeX, shakeTransform.localPosition.y, shakeTransform.localPosition.z);
            }

            time += Time.deltaTime;
            // While any fluid remains, the container is poured out at 100000 × deltaTime per
            // frame, for example 1600 in a 0.016 s frame.
            if (fluidContainer.FluidFullPercent > 0)
            {
                fluidContainer.ManualPourLiquid(100000 * Time.deltaTime, fluidContainer.transform.position);
            }
            yield return null;
        }
        // Puts x back to its starting value, whether or not shaking was on.
        shakeTransform.localPosition = new Vector3(initShakeX, shakeTransform.localPosition.y, shakeTransform.localPosition.z);

		doorHinge.Grabbable.enabled = true;

        StopWashing();
    }

    private void StopWashing()
    {
		// CloseAndDeleteContents also calls this when no cycle is running, so the end clip plays
		// in that case too.
		lorvevelAudioSource.UnityAudioSource.loop = false;
		lorvevelAudioSource.Play(washEndClip);


		isRunning = false;
    }

    private void DoorOpened(GrabbableHinge hinge)
    {
        doorClosed = false;
        if (egg != null)
        {
            egg.IsInDryer = false;
        }
    }

    private void DoorClosed(GrabbableHinge hinge)
    {
        doorClosed = true;
        if (egg != null)
        {
            egg.IsInDryer = true;
        }
    }

    public void CloseAndDeleteContents()
    {
        if (isRunning)
        {
            // Stopped, the cycle no longer makes the door grabbable again at its end.
            StopCoroutine(shakeRoutine);
            doorHinge.Grabbable.enabled = true;
        }
        StopWashing();

        // An open door is locked through the hinge; this method does not set doorClosed itself,
        // only DoorClosed does.
        if (!doorClosed)
        {
            doorHinge.LockUpper();
        }

        List<PickupableItem> items = itemCollectionZone.ItemsInCollection;
        if (items.Count > 0)
        {
            // Walks from last to first. Destroy takes effect at the end of the frame, and each
            // item that leaves the zone then reaches ItemRemoved.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Destroy(items[i].gameObject);
            }
        }
    }

    public void EmptyFluid()
    {
        fluidContainer.Empty();
    }

    /// <summary>
    /// Empties the intro list, so later washes never match it; this does not by itself set
    /// useAlternateShakeDuration.
    /// </summary>
    public void CompleteIntro()
    {
        worldItemsRequiredToCompleteIntro.Clear();
    }
}
