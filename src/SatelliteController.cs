/*
 * Drives a satellite puzzle in which a fully charged battery unlocks a fuse door behind a push
 * button, while a bolted front panel holds a set of loose secondary panels in place. Start waits
 * for the fuse items and the front panel to be attached, then locks their pickups and hands
 * control of the panel to a slider. Attach-point and button events, subscribed in OnEnable, move
 * that state forward. Battery charge turns the button and wire green or red through
 * SetFusePanelUnlockedState, bolts decide whether the panel can be lifted off, and removing the
 * panel frees the secondary panels. isUnlocked and isAlreadyOpen are shared by the button and
 * battery handlers.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class SatelliteController : MonoBehaviour
{
    [SerializeField]
    private WorldItemData thisWorldItemData;

    [SerializeField]
    private AttachablePoint[] boltAttachPoints;
    [SerializeField]
    private AttachablePoint panelAttachPoint;
    private AttachableItem panel;
    /// <summary>
    /// Pickup component of the item in panelAttachPoint, assigned in Start once the panel is
    /// attached; the bolt handlers rely on Start having reached that point.
    /// </summary>
    private PickupableItem panelPickupable;
    /// <summary>
    /// Grabbable of the panel's child slider, assigned in Start; while it is enabled the panel is
    /// moved by sliding instead of being picked up.
    /// </summary>
    private GrabbableItem panelSliderGrabbable;

    [SerializeField]
    private Rigidbody[] secondaryPanels_rb;
    /// <summary>
    /// Built in Awake with one entry per Rigidbody in secondaryPanels_rb, in the same order, so
    /// index i in both arrays refers to the same panel.
    /// </summary>
    private GrabbableItem[] secondaryPanels_Grabbable;

    [SerializeField]
    private AttachablePoint batteryAttachPoint;

    [Header("Button")]
    [SerializeField]
    private PushableButton pushButton;
    [SerializeField]
    private MeshRenderer buttonRenderer;
    [SerializeField]
    [Space]
    private Material redButton;
    [SerializeField]
    private AudioClip buttonFailClip;
    [SerializeField]
    private ParticleSystem failParticles;
    [SerializeField]
    [Space]
    private Material greenButton;
    [SerializeField]
    private AudioClip regularClickClip;

    [Header("Wire")]
    [SerializeField]
    private MeshRenderer buttonWire;
    [SerializeField]
    private UVScroll uvScroll;
    [SerializeField]
    private Material redWire;
    [SerializeField]
    private Material greenWire;

    [Header("Fuse")]
    [SerializeField]
    private Animation fuseDoorAnim;
    [SerializeField]
    private AudioClip fuseDoorClip;
    [SerializeField]
    private AnimationClip fuseDoorOpen;
    [SerializeField]
    private AttachablePoint leftFuseAttachPoint;
    [SerializeField]
    private AttachablePoint rightFuseAttachPoint;

    /// <summary>
    /// True while the button is green; it changes only through SetFusePanelUnlockedState.
    /// </summary>
    private bool isUnlocked;
    /// <summary>
    /// Set once the fuse door has opened and never cleared, so the door opens only once and later
    /// battery removals no longer turn the button red.
    /// </summary>
    private bool isAlreadyOpen;


    private void Awake()
    {
        SetFusePanelUnlockedState(false);

        secondaryPanels_Grabbable = new GrabbableItem[secondaryPanels_rb.Length];

        for (int i = 0; i < secondaryPanels_rb.Length; i++)
        {
            // Secondary panels stay kinematic and ungrabbable until the front panel is detached.
            secondaryPanels_rb[i].isKinematic = true;
            secondaryPanels_Grabbable[i] = secondaryPanels_rb[i].GetComponent<GrabbableItem>();
            secondaryPanels_Grabbable[i].enabled = false;
        }
    }

    /// <summary>
    /// Runs as a coroutine polling once per frame; the two waits happen in order, so the panel
    /// setup below is not reached until both fuse points are filled.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        while (!leftFuseAttachPoint.IsOccupied || !rightFuseAttachPoint.IsOccupied)
        {
            yield return null;
        }

        // Hack to prevent swapping a fused for a unfused battery
        leftFuseAttachPoint.AttachedItems[0].PickupableItem.enabled = false;
        rightFuseAttachPoint.AttachedItems[0].PickupableItem.enabled = false;


        while (!panelAttachPoint.IsOccupied)
        {
            yield return null;
        }
        // Only the first attached item is used; this is the panel that the bolt handlers later
        // lock and free.
        panelPickupable = panelAttachPoint.AttachedItems[0].PickupableItem;
        // Disable the panel pickupable when the master panel is attached
        panelPickupable.enabled = false;

        // Enable the Panel Slider when the panel pickupable is disabled
        var panelSlider = panelPickupable.GetComponentInChildren<GrabbableSlider>();
        // If no slider child exists, only a warning is logged and panelSliderGrabbable is left
        // unset.
        if (panelSlider == null)
        {
            Debug.LogWarning("The Satellite Panel is missing a child that acts as a grabbable slider.");
        }
        else
        {
            panelSliderGrabbable = panelSlider.Grabbable;
            // We want it enabled by default as this panel cannot be pulled off
            panelSliderGrabbable.enabled = true;
        }

        yield break;
    }

    private void OnEnable()
    {
        // Each subscription here is mirrored in OnDisable, so handlers do not pile up across
        // enable cycles.
        pushButton.OnButtonPushed += PushButton_OnButtonPushed;

        panelAttachPoint.OnObjectWasDetached += PanelAttachPoint_OnObjectWasDetached;

        batteryAttachPoint.OnObjectWasAttached += BatteryAttachPoint_OnObjectWasAttached;
        batteryAttachPoint.OnObjectWasDetached += BatteryAttachPoint_OnObjectWasDetached;

        for (int i = 0; i < boltAttachPoints.Length; i++)
        {
            boltAttachPoints[i].OnObjectWasAttached += BoltAttachPoint_OnObjectWasAttached;
            boltAttachPoints[i].OnObjectWasDetached += BoltAttachPoint_OnObjectWasDetached;
        }

        // These objects might sometimes not be enabled because of loading order?
        for (int i = 0; i < secondaryPanels_rb.Length; i++)
        {
            if (secondaryPanels_rb[i] != null
            && secondaryPanels_rb[i].gameObject != null
            && !secondaryPanels_rb[i].gameObject.activeSelf)
            {
                secondaryPanels_rb[i].gameObject.SetActive(true);
            }
        }
    }

    private void OnDisable()
    {
        pushButton.OnButtonPushed -= PushButton_OnButtonPushed;

        panelAttachPoint.OnObjectWasDetached -= PanelAttachPoint_OnObjectWasDetached;

        batteryAttachPoint.OnObjectWasAttached -= BatteryAttachPoint_OnObjectWasAttached;
        batteryAttachPoint.OnObjectWasDetached -= BatteryAttachPoint_OnObjectWasDetached;

        for (int i = 0; i < boltAttachPoints.Length; i++)
        {
            boltAttachPoints[i].OnObjectWasAttached -= BoltAttachPoint_OnObjectWasAttached;
            boltAttachPoints[i].OnObjectWasDetached -= BoltAttachPoint_OnObjectWasDetached;
        }

        // Disabling the controller also hides the secondary panels; OnEnable reactivates them.
        for (int i = 0; i < secondaryPanels_rb.Length; i++)
        {
            if (secondaryPanels_rb[i] != null)
            {
                secondaryPanels_rb[i].gameObject.SetActive(false);
            }
        }
    }

    private void PushButton_OnButtonPushed(PushableButton pb)
    {
        // The USED event is reported on every push, whether or not the door opens.
        WorldEventsManager.Instance.EventOccurredSingleItem(thisWorldItemData, "USED");

        // Example: with a full battery attached, isUnlocked is true, so the first push opens the
        // door and later pushes only report the event; while the button is red, a push plays
        // failParticles instead.
        if (isUnlocked)
        {
            if (!isAlreadyOpen)
            {
                isAlreadyOpen = true;

                // open fuse door
                fuseDoorAnim.Play(fuseDoorOpen.name);
                AudioManager.Instance.Play(fuseDoorClip, leftFuseAttachPoint.transform.position, 1f, 1f);

                // Hack to see if the player swap for a none fused battery after unlocking the fuse panel
                batteryAttachPoint.AttachedItems[0].PickupableItem.enabled = false;
                // Once the door opens, the fuses that Start made unpickable become removable; each
                // side is checked for an occupant before its item is touched.
                if (leftFuseAttachPoint.IsOccupied)
                {
                    leftFuseAttachPoint.AttachedItems[0].PickupableItem.enabled = true;
                }

                if (rightFuseAttachPoint.IsOccupied)
                {
                    rightFuseAttachPoint.AttachedItems[0].PickupableItem.enabled = true;
                }
            }
        }
        else
        {
            failParticles.Play();
        }
    }

    private void BatteryAttachPoint_OnObjectWasAttached(AttachablePoint point, AttachableItem item)
    {
        MicroverseBatteryController battery = item.GetComponent<MicroverseBatteryController>();

        // Unlocks only when the attached item has a battery controller reporting a charge of at
        // least 1f. Any other item, or a battery at 0.8, sets the locked state.
        if (battery != null && battery.CurrentChargePercentage >= 1f)
        {
            SetFusePanelUnlockedState(true);
        }
        else
        {
            SetFusePanelUnlockedState(false);
        }
    }

    private void BatteryAttachPoint_OnObjectWasDetached(AttachablePoint point, AttachableItem item)
    {
        // Once the door is open, removing the battery leaves the button green.
        if (!isAlreadyOpen)
        {
            SetFusePanelUnlockedState(false);
        }
    }

    private void PanelAttachPoint_OnObjectWasDetached(AttachablePoint arg1, AttachableItem arg2)
    {
        // Each secondary panel gets physics, a small random impulse of 0.1 to 0.25 along its local
        // right axis, and a torque about that axis, and then becomes grabbable.
        for (int i = 0; i < secondaryPanels_rb.Length; i++)
        {
            secondaryPanels_rb[i].isKinematic = false;
            secondaryPanels_rb[i].AddForce(secondaryPanels_rb[i].transform.right * Random.Range(0.1f, 0.25f), ForceMode.Impulse);
            secondaryPanels_rb[i].AddTorque(secondaryPanels_rb[i].transform.right);
            secondaryPanels_Grabbable[i].enabled = true;
        }

        // Remove attach points
        for (int i = 0; i < boltAttachPoints.Length; i++)
        {
            boltAttachPoints[i].enabled = false;
        }

        panelAttachPoint.enabled = false;
    }

    private void SetFusePanelUnlockedState(bool unlocked)
    {
        // Returns early when the state is unchanged, so repeated calls with the same value do not
        // reassign materials or sounds.
        if (isUnlocked == unlocked)
        {
            return;
        }

        if (unlocked)
        {
            buttonRenderer.material = greenButton;
            buttonWire.material = greenWire;
            pushButton.soundWhenPushed = regularClickClip;

            // UpdateMaterial is called after buttonWire gets its green material and before the
            // scroll is enabled.
            uvScroll.UpdateMaterial();
            uvScroll.enabled = true;
        }
        else
        {
            buttonRenderer.material = redButton;
            buttonWire.material = redWire;
            // In the locked state, the button's push sound becomes the failure clip.
            pushButton.soundWhenPushed = buttonFailClip;
            uvScroll.enabled = false;
        }

        isUnlocked = unlocked;
    }
    
    private void BoltAttachPoint_OnObjectWasAttached(AttachablePoint arg1, AttachableItem arg2)
    {
        // Attaching any bolt while the panel sits in place ties the panel to its slider again.
        if(panelAttachPoint.IsOccupied)
        {
            panelPickupable.enabled = false;
            panelSliderGrabbable.enabled = true;
        }
    }

    private void BoltAttachPoint_OnObjectWasDetached(AttachablePoint arg1, AttachableItem arg2)
    {
        // The panel is freed only when no bolt point is occupied. With three bolts, removing the
        // first two changes nothing and removing the third frees it.
        bool allEmpty = true;

        for (int i = 0; i < boltAttachPoints.Length; i++)
        {
            if(boltAttachPoints[i].IsOccupied)
            {
                allEmpty = false;
            }
        }

        if(allEmpty)
        {
            panelPickupable.enabled = true;

            // Let go if needed
            if(panelSliderGrabbable.IsCurrInHand)
            {
                // A hand holding the slider is carried over: the slider is released with zero
                // velocities, and the same hand grabs the panel pickup.
                InteractionHandController myHand = panelSliderGrabbable.CurrInteractableHand;
                panelSliderGrabbable.Release(myHand, Vector3.zero, Vector3.zero, false, false);
                panelPickupable.Grab(myHand);
            }
            // The slider is disabled whether or not it was being held.
            panelSliderGrabbable.enabled = false;
        }
    }
}
