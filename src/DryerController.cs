/*
 * Runs a dryer. It tracks the items in a collection zone and reports them to WorldEventsManager. A
 * button press starts a timed shake only when the door hinge is fully closed. During the shake,
 * each tracked item is reported as heated, wet laundry becomes clean, a looping sound plays and a
 * transform wobbles. All event handlers are subscribed in OnEnable and removed in OnDisable. The
 * lint trap hinge decides whether the cartridge slot is enabled. Attaching a cartridge lets the
 * switch found through troySwitchUniqueData swap. Public methods open or close the door and switch
 * the portal object.
 */
using LanlaLin;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin.Audio;

public class DryerController : MonoBehaviour
{
    /// <summary>
    /// Locked makes each button's rigidbody kinematic and disables the button component. Unlocked
    /// reverses both.
    /// </summary>
    public enum ButtonState
    {
        Locked,
        Unlocked
    }

    [SerializeField]
    private ItemCollectionZone itemCollectionZone;
    [SerializeField]
    private WorldItem worldItem;
    [SerializeField]
    private Transform shakeTransform;
    [SerializeField]
    private GrabbableHinge doorHinge;
    public GrabbableHinge DoorHinge
    {
        get
        {
            return doorHinge;
        }
    }
    [SerializeField]
    private GrabbableHinge lintTrapHinge;
    public GrabbableHinge LintTrapHinge
    {
        get
        {
            return lintTrapHinge;
        }
    }

    [SerializeField]
    private float shakeDuration;
    [SerializeField]
    private bool doShake;

    [SerializeField]
    private Transform drumTransform;

    [SerializeField]
    private AudioSourceHelper lorvevelAudioSource;
    [SerializeField]
    private AudioClip dryClip;

    [SerializeField]
    private AudioClip dryStartClip;
    [SerializeField]
    private AudioClip dryEndClip;

    /// <summary>
    /// Holds the items currently inside the collection zone, in the order they were added. Entries
    /// can become destroyed objects, so the shake loop checks each one for null.
    /// </summary>
    [SerializeField]
    private List<WorldItem> addedItems;

    /// <summary>
    /// Set by whichever item was added most recently. It becomes null when that item has no egg
    /// component, and any removal clears it, even the removal of a different item.
    /// </summary>
    private SpacePetEggController egg;

    [SerializeField]
    private PushableButton[] buttons;
    [SerializeField]
    private AttachablePoint cartridgeSlot;

    [SerializeField]
    private UniqueObjectData troySwitchUniqueData;

    [SerializeField]
    private GameObject dryerPortal;
    [SerializeField]
    private GameObject[] InnerCollidersToDisable;

    /// <summary>
    /// Duration in seconds of the door open and close tweens.
    /// </summary>
    private const float DOOR_TIME = 0.5f;

    /// <summary>
    /// Set for the whole shake coroutine so a second press cannot start an overlapping shake.
    /// </summary>
    private bool isShaking;

    /// <summary>
    /// The amount sent with each item's HEATED_TO_DEGREES event.
    /// </summary>
    [SerializeField]
    private float worldItem_HeatedToDegrees = 100;

    private void OnEnable()
    {
        itemCollectionZone.OnItemsInCollectionAdded += ItemAdded;
        itemCollectionZone.OnItemsInCollectionRemoved += ItemRemoved;

        doorHinge.OnHingeActivated += DoorOpen;
        doorHinge.OnHingeReset += DoorClosed;
        for (var i = 0; i < buttons.Length; i++)
        {
            buttons[i].OnButtonPushed += ButtonPressed;
        }

        cartridgeSlot.OnObjectWasAttached += CartridgeSlot_OnObjectWasAttached;

        lintTrapHinge.OnHingeActivated += LintTrapHinge_OnHingeActivated;
        lintTrapHinge.OnHingeReset += LintTrapHinge_OnHingeReset;
    }

    private void OnDisable()
    {
        itemCollectionZone.OnItemsInCollectionAdded -= ItemAdded;
        itemCollectionZone.OnItemsInCollectionRemoved -= ItemRemoved;

        doorHinge.OnHingeActivated -= DoorOpen;
        doorHinge.OnHingeReset -= DoorClosed;
        for (var i = 0; i < buttons.Length; i++)
        {
            buttons[i].OnButtonPushed -= ButtonPressed;
        }

        cartridgeSlot.OnObjectWasAttached -= CartridgeSlot_OnObjectWasAttached;

        lintTrapHinge.OnHingeActivated -= LintTrapHinge_OnHingeActivated;
        lintTrapHinge.OnHingeReset -= LintTrapHinge_OnHingeReset;
    }

    private void CartridgeSlot_OnObjectWasAttached(AttachablePoint arg1, AttachableItem arg2)
    {
        // The switch is looked up on each attachment, and nothing happens if no component is
        // registered for that data.
        var troySwitchComp = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<TroyActivationSwitchController>(troySwitchUniqueData);
        if (troySwitchComp)
        {
            troySwitchComp.AllowSwap();
        }
    }

    private void LintTrapHinge_OnHingeReset(GrabbableHinge arg1)
    {
        // Closing the lint trap disables the cartridge slot so nothing can be attached.
        cartridgeSlot.enabled = false;
    }

    private void LintTrapHinge_OnHingeActivated(GrabbableHinge arg1)
    {
        // Opening the lint trap re-enables the slot only while it is empty.
        if (!cartridgeSlot.IsOccupied)
        {
            cartridgeSlot.enabled = true;
        }
    }

    private void ItemAdded(ItemCollectionZone zone, PickupableItem item)
    {
        // Items without a WorldItem are not tracked or reported, but they still replace the egg
        // reference below.
        var wItem = item.GetComponent<WorldItem>();
        if (wItem != null)
        {
            addedItems.Add(wItem);
            WorldEventsManager.Instance.EventOccurredItemAppliedToItem(wItem.Data, worldItem.Data, "ADDED_TO");
        }
        egg = item.GetComponent<SpacePetEggController>();
    }

    private void ItemRemoved(ItemCollectionZone zone, PickupableItem item)
    {
        var wItem = item.GetComponent<WorldItem>();
        if (wItem != null)
        {
            addedItems.Remove(wItem);
            WorldEventsManager.Instance.EventOccurredItemAppliedToItem(wItem.Data, worldItem.Data, "REMOVED_FROM");
        }
        egg = null;
    }

    public void SetButtonState(ButtonState targetState)
    {
        for (var i = 0; i < buttons.Length; i++)
        {
            // Both the rigidbody and the button component are switched, so a locked button can
            // neither move nor react.
            buttons[i].GetComponent<Rigidbody>().isKinematic = (targetState == ButtonState.Locked);
            buttons[i].enabled = (targetState != ButtonState.Locked);
        }
    }

    /// <summary>
    /// The index is ignored; every overload starts the same drying.
    /// </summary>
    public void ButtonPressed(int index)
    {
        StartDrying();
    }

    public void ButtonPressed(PushableButton button)
    {
        StartDrying();
    }

    private void StartDrying()
    {
        // ACTIVATED is reported on every press, even when the shake does not start.
        WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "ACTIVATED");

        //	If the door is open dont do the thing
        if (doorHinge.NormalizedAxisValue == 0 && !isShaking)
        {
            StartCoroutine(ShakeRoutine());
        }
    }

    /// <summary>
    /// Opens the door in both cases. The inner colliders are set to the opposite of the portal, so
    /// turning the portal on turns them off.
    /// </summary>
    public void SetDryerPortalActive(bool isActive)
    {
        //	Open the paddle door
        OpenDryerDoor();

        SetInnerCollidersActive(!isActive);

        dryerPortal.SetActive(isActive);
    }

    public void OpenDryerDoor()
    {
        // The tween is skipped while the hinge's upper limit is locked, and CloseDryerDoor behaves
        // the same way with the lower lock.
        if (!doorHinge.IsUpperLocked)
        {
            doorHinge.TweenToNormalizedAxisValue(1, DOOR_TIME, 0, GoEaseType.QuadInOut);
        }
    }

    public void CloseDryerDoor()
    {
        if (!doorHinge.IsLowerLocked)
        {
            doorHinge.TweenToNormalizedAxisValue(0, DOOR_TIME, 0, GoEaseType.QuadInOut);
        }
    }

    public void SetInnerCollidersActive(bool isActive)
    {
        for (var i = 0; i < InnerCollidersToDisable.Length; i++)
        {
            InnerCollidersToDisable[i].SetActive(isActive);
        }
    }

    /// <summary>
    /// Items are processed once at the start, so items added during the shake are not heated or
    /// cleaned.
    /// </summary>
    private IEnumerator ShakeRoutine()
    {
        isShaking = true;

        // Disable Door Grabbable -- it can mess with the animation state
        doorHinge.Grabbable.enabled = false;

        for (int i = 0; i < addedItems.Count; i++)
        {
            if (addedItems[i] != null)
            {
                var wItem = addedItems[i].GetComponent<WorldItem>();

                if (wItem && wItem.Data)
                {
                    WorldEventsManager.Instance.EventOccurredSingleItemWithAmount(wItem.Data, "HEATED_TO_DEGREES", worldItem_HeatedToDegrees);
                }

                //	Make it clean!
                var laundryItem = addedItems[i].GetComponent<LaundryItem>();

                if (laundryItem != null &&
                    laundryItem.state == LaundryState.Wet)
                {
                    Debug.Log("Making " + addedItems[i].Data.ItemName + " Clean");
                    // Only items in the Wet state change; clean or other laundry is left as it is.
                    laundryItem.ChangeState(LaundryState.Clean, false);
                }
            }
        }

        float time = 0;
        float initShakeX = shakeTransform.localPosition.x;
        float newShakeX = initShakeX;

        lorvevelAudioSource.UnityAudioSource.loop = true;
        lorvevelAudioSource.Clip = dryClip;

        lorvevelAudioSource.Play();

        while (time < shakeDuration)
        {
            // The offset swings by at most 1/200 = 0.005 local units. At time 0.0157 seconds,
            // sin(1.57) is about 1, which gives +0.005.
            newShakeX = initShakeX + Mathf.Sin(time * 100) / 200;

            if (doShake)
            {
                shakeTransform.localPosition
                    = new Vector3(newShakeX,
                    shakeTransform.localPosition.y,
                    shakeTransform.localPosition.z);
            }

            // Time grows by each frame's delta, so shakeDuration is in seconds of game time.
            time += Time.deltaTime;
            yield return null;
        }

        // Puts the x position back at its starting value, even if doShake was off, so the wobble
        // leaves no offset behind.
        shakeTransform.localPosition
            = new Vector3(initShakeX,
            shakeTransform.localPosition.y,
            shakeTransform.localPosition.z);

        // Re-enable Door Grabbables
        doorHinge.Grabbable.enabled = true;

        lorvevelAudioSource.Stop();

        // The loop is stopped before StopDrying plays the end clip once with looping turned off.
        StopDrying();

        isShaking = false;
    }

    private void StopDrying()
    {
        lorvevelAudioSource.UnityAudioSource.loop = false;

        lorvevelAudioSource.Play(dryEndClip);
    }

    public void DialChanged(int index)
    {
        // Maps the dial index to seconds: index 0 gives 1 second and index 2 gives 3 seconds.
        shakeDuration = index + 1;
    }

    private void DoorOpen(GrabbableHinge hinge)
    {
        WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "OPENED");

        // Opening the door marks the tracked egg as out of the dryer; closing it marks the egg as
        // in again.
        if (egg != null)
            egg.IsInDryer = false;
    }

    private void DoorClosed(GrabbableHinge hinge)
    {
        WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "CLOSED");

        if (egg != null)
            egg.IsInDryer = true;
    }

}
