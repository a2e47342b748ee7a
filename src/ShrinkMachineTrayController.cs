/*
 * Runs a machine tray that the eject button slides open and closed, tracks the dish seated on the
 * tray's attach point, and tells listeners when the tray becomes ready or not ready. Each press of
 * the button alternates between OpenTray and CloseTray, using isTrayClosed to decide which one
 * runs. Both methods tween the slider, play the same clip and switch the pickup component on the
 * dish on or off. The attach and detach callbacks keep currentAttachedDish current, and a change
 * in the dish's item data raises OnDishItemDataChange. SetReady is the one place that changes
 * isReady, and it raises an event only when the value changes.
 */
using System;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class ShrinkMachineTrayController : MonoBehaviour
{
    [SerializeField] private GrabbableSlider traySlider = null;
    [SerializeField] private AttachablePoint dishAttachPoint = null;

    [SerializeField] private PushableButton ejectButton = null;
    [SerializeField] private AudioClip trayOpenClip = null;
    [SerializeField] private AudioSourceHelper presetAudioSource = null;

    public event Action<ShrinkMachineTrayController> OnBecameReady;
    public event Action<ShrinkMachineTrayController> OnBecameNotReady;
    public event Action<ShrinkMachineTrayController, WorldItemData> OnDishItemDataChange;

    private PickupableItem currentAttachedDish = null;
    private WorldItemData currentDishItemData = null;
    /// <summary>
    /// Starts true to match the closed tray at startup, so a SetReady(true) call raises nothing
    /// until the tray has opened once.
    /// </summary>
    private bool isReady = true;
    /// <summary>
    /// Decides what the next button press does: true means the next press opens the tray.
    /// </summary>
    private bool isTrayClosed = true;

    public bool IsReady { get { return isReady; } }
    public WorldItemData CurrentDishItemData { get { return currentDishItemData; } }

    /// <summary>
    /// Each subscription here is removed in OnDisable, so a disabled controller ignores button
    /// presses and attach changes.
    /// </summary>
    private void OnEnable()
    {
        ejectButton.OnButtonPushed += EjectButtonPushed;

        dishAttachPoint.OnObjectWasAttached += DishWasAttached;
        dishAttachPoint.OnObjectWasDetached += DishWasDetached;
    }

    private void OnDisable()
    {
        ejectButton.OnButtonPushed -= EjectButtonPushed;

        dishAttachPoint.OnObjectWasAttached -= DishWasAttached;
        dishAttachPoint.OnObjectWasDetached -= DishWasDetached;
    }

    private void Start()
    {
        // Auto-attach the dish
        dishAttachPoint.RefillOneItemImmediate();
        // Calls the attach handler directly after the refill to set currentAttachedDish. Because
        // currentDishItemData starts null, this also raises OnDishItemDataChange with the first
        // dish's data whenever that data is not null.
        DishWasAttached(dishAttachPoint, dishAttachPoint.AttachedItems[0]);
        // The tray starts closed, so the dish cannot be picked up until it opens.
        if(currentAttachedDish != null)
        {
            currentAttachedDish.enabled = false;
        }
    }

    private void EjectButtonPushed(PushableButton button)
    {
        if(isTrayClosed)
        {
            OpenTray();
        }
        else
        {
            CloseTray();
        }
    }

    private void CloseTray()
    {
        if(currentAttachedDish != null)
        {
            currentAttachedDish.enabled = false; // Don't drop it, either
            // The tray becomes ready again only when a dish is on it, so closing an empty tray
            // leaves IsReady false from the earlier open.
            SetReady(true);
        }

        traySlider.UnlockUpper(true, true, true);
        // Normalized 0 is the closed end, the opposite of OpenTray's tween to 1.
        traySlider.TweenToNormalizedAxisValue(0f, 0.5f, 0f, GoEaseType.QuadInOut, false);

        // The same clip plays for both opening and closing.
        AudioManager.Instance.Play(trayOpenClip, presetAudioSource, traySlider.transform, 1f, 1f);
        isTrayClosed = true;
    }

    private void OpenTray()
    {
        if(currentAttachedDish != null)
        {
            currentAttachedDish.enabled = true;
        }
        // Runs whether or not a dish is attached, so an open tray is never reported as ready.
        SetReady(false);
        traySlider.TweenToNormalizedAxisValue(1f, 0.5f, 0f, GoEaseType.QuadInOut, false);

        AudioManager.Instance.Play(trayOpenClip, presetAudioSource, traySlider.transform, 1f, 1f);
        isTrayClosed = false;
    }

    private void DishWasAttached(AttachablePoint point, AttachableItem item)
    {
        currentAttachedDish = item.PickupableItem;
        WorldItemData newDishData = currentAttachedDish.GetComponent<WorldItem>().Data;
        // Compares the data objects, so attaching another dish with the same data raises no event.
        if(newDishData != currentDishItemData)
        {
            currentDishItemData = newDishData;
            if(OnDishItemDataChange != null)
            {
                OnDishItemDataChange(this, currentDishItemData);
            }
        }
    }

    private void DishWasDetached(AttachablePoint point, AttachableItem item)
    {
        // Clears only the dish reference; currentDishItemData keeps the last dish's data, so
        // CurrentDishItemData still returns it and no change event is raised.
        currentAttachedDish = null;
    }

    /// <summary>
    /// Sets what "IsReady" returns and raises OnBecameReady or OnBecameNotReady when it changes.
    /// </summary>
    private void SetReady(bool ready)
    {
        // The early return stops listeners from getting the same readiness event twice in a row.
        if(ready == isReady)
        {
            return;
        }

        isReady = ready;
        if(isReady && OnBecameReady != null)
        {
            OnBecameReady(this);
        }
        else if(!isReady && OnBecameNotReady != null)
        {
            OnBecameNotReady(this);
        }
    }

    /// <summary>
    /// Shows or hides the dish's whole GameObject, and does nothing while no dish is attached.
    /// </summary>
    public void SetDishActive( bool isActive)
    {
        if(currentAttachedDish != null)
        {
            currentAttachedDish.gameObject.SetActive(isActive);
        }
    }
}
