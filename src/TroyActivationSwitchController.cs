/*
 * Controls a hinge switch that swaps the washer and dryer for the Troy machine. Lowering the
 * switch only works after AllowSwap; it then locks the washer and dryer buttons, closes and locks
 * their hinges, pulses the awakening triggers for one frame, sets the brain variable and raises
 * ACTIVATED. Raising the switch raises DEACTIVATED. Both directions go through PlayDryerAnimation,
 * which runs one swap animation at a time, keeps at most one request waiting and plays only when
 * the switch state differs from the shown machine. Start resolves the washer and dryer, while the
 * Troy machine is looked up each time an animation is requested.
 */
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;


public class TroyActivationSwitchController : MonoBehaviour
{
    private const string ToTroyAnimClip = "ToTroy";
    private const string ToDryerAnimClip = "ToDryer";

    [SerializeField]
    private GrabbableHinge troySwitch;
    [SerializeField]
    private UniqueObjectData washerUniqueObjectData;
    [SerializeField]
    private UniqueObjectData dryerUniqueObjectData;
    [SerializeField]
    private UniqueObjectData troyMachineUniqueObjectData;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private AnimationClip washerAndDryerSwapAnimClip;
    /// <summary>
    /// Which machine is currently shown; it changes only when a swap animation starts.
    /// </summary>
    private bool onTroy = false;
    private bool switchIsDown = false;
    private bool isAnimating = false;
    private bool animInQueue = false;

    /// <summary>
    /// Stays false until AllowSwap; until then, lowering the switch shows the error text and plays
    /// the fail sound.
    /// </summary>
    private bool canSwap = false;

    private WashingMachineController washer;
    private DryerController dryer;
    private TroyMachineController troyMachine;

    [SerializeField]
    private TextMeshPro troyText;
    [SerializeField]
    private TextMeshPro errorText;

    [SerializeField]
    private AudioClip successClip;
    [SerializeField]
    private AudioClip failClip;

    [SerializeField]
    private GameObject awakeningTriggers;
    private Collider[] awakeningColliders;

    private List<PushableButton> pushableButtons;

    private void Start()
    {
        canSwap = false;
        if (awakeningTriggers != null)
        {
            awakeningColliders = awakeningTriggers.GetComponentsInChildren<Collider>();
        }

        if(awakeningColliders != null)
        {
            for (int i = 0; i < awakeningColliders.Length; i++)
            {
                // Awakening triggers stay off except for the one-frame pulse in
                // CloseAllWasherDryerHinges.
                awakeningColliders[i].enabled = false;
            }
        }

        washer = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<WashingMachineController>(washerUniqueObjectData);
        dryer = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<DryerController>(dryerUniqueObjectData);
    }

    private void OnEnable()
    {
        troySwitch.OnLowerLocked += TroySwitch_OnLowerLocked;
        troySwitch.OnUpperLocked += TroySwitch_OnUpperLocked;
    }

    private void OnDisable()
    {
        troySwitch.OnLowerLocked -= TroySwitch_OnLowerLocked;
        troySwitch.OnUpperLocked -= TroySwitch_OnUpperLocked;
    }

    public void ShowDryer(bool isDryer)
    {
        // Moves the switch only when it disagrees with the requested machine; a tween duration of
        // 0 snaps it at once.
        if (isDryer && switchIsDown)
        {
            troySwitch.TweenToNormalizedAxisValue(1f, 0f, 0f);
            troySwitch.LockUpper();
        }
        else if (!isDryer && !switchIsDown)
        {
            troySwitch.TweenToNormalizedAxisValue(0f, 0f, 0f);
            troySwitch.LockLower();
        }
    }

    private void TroySwitch_OnLowerLocked(GrabbableHinge arg1, bool arg2)
    {
        if (canSwap) 
        {
            troyText.gameObject.SetActive(true);
            errorText.gameObject.SetActive(false);
            // Grabbing is disabled so the player cannot reopen anything while it closes;
            // PlayDryerAnimation enables it again after the swap.
            dryer.DoorHinge.Grabbable.enabled = false;
            dryer.LintTrapHinge.Grabbable.enabled = false;
            washer.DoorHinge.Grabbable.enabled = false;

            StartCoroutine(CloseAllWasherDryerHinges());
        }
        else
        {
            troyText.gameObject.SetActive(false);
            errorText.gameObject.SetActive(true);
            AudioManager.Instance.Play(failClip, troySwitch.transform, 1f);
        }

    }

    private IEnumerator CloseAllWasherDryerHinges()
    {
        washer.SetButtonState(WashingMachineController.ButtonState.Locked);
        dryer.SetButtonState(DryerController.ButtonState.Locked);

        float closeDoorTime = 0.425f;

        if (!dryer.DoorHinge.IsLowerLocked)
        {
            dryer.DoorHinge.TweenToNormalizedAxisValue(0f, closeDoorTime, 0f);
        }
        if (!dryer.LintTrapHinge.IsLowerLocked)
        {
            dryer.LintTrapHinge.TweenToNormalizedAxisValue(0f, closeDoorTime, 0f);
        }
        if (!washer.DoorHinge.IsUpperLocked)
        {
            washer.DoorHinge.TweenToNormalizedAxisValue(1f, closeDoorTime, 0f);
        }
        // Waits until every hinge sits exactly at its closed value; a hinge already locked there
        // passes at once.
        while (dryer.DoorHinge.NormalizedAxisValue != 0f || dryer.LintTrapHinge.NormalizedAxisValue != 0f || washer.DoorHinge.NormalizedAxisValue != 1f)
        {
            yield return null;
        }

        if(!dryer.LintTrapHinge.IsLowerLocked)
        {
            dryer.LintTrapHinge.LockLower();
        }
        if (!dryer.DoorHinge.IsLowerLocked)
        {
            dryer.DoorHinge.LockLower();
        }
        if (!washer.DoorHinge.IsUpperLocked)
        {
            washer.DoorHinge.LockUpper();
        }

        // Turns the triggers on for a single frame so overlapping bodies are detected once, then
        // turns them off again.
        if(awakeningColliders != null)
        {
            for (int i = 0; i < awakeningColliders.Length; i++)
            {
                awakeningColliders[i].enabled = true;
            }
        }

        yield return null;

        if (awakeningColliders != null)
        {
            for (int i = 0; i < awakeningColliders.Length; i++)
            {
                awakeningColliders[i].enabled = false;
            }
        }

        yield return null;

        AudioManager.Instance.Play(successClip, troySwitch.transform, 1f);
        SwitchFlipped(true);
        yield return new WaitForSeconds(1f);


        // One second after the success sound, the three hinge bodies stop responding to physics.
        dryer.DoorHinge.GetComponent<Rigidbody>().isKinematic = true;
        dryer.LintTrapHinge.GetComponent<Rigidbody>().isKinematic = true;
        washer.DoorHinge.GetComponent<Rigidbody>().isKinematic = true;
    }

    private void TroySwitch_OnUpperLocked(GrabbableHinge arg1, bool arg2)
    {
        errorText.gameObject.SetActive(false);

        SwitchFlipped(false);
    }

    private void SwitchFlipped(bool isDown)
    {
        BrainManager.Instance.VariableListStatus.SetVariable("TroyMachineSwitchActivated", isDown);

        if (isDown)
        {
            WorldEventsManager.Instance.EventOccurredSingleItem(troySwitch.Grabbable.InteractableItem.WorldItemData, "ACTIVATED");
        }
        else
        {
            WorldEventsManager.Instance.EventOccurredSingleItem(troySwitch.Grabbable.InteractableItem.WorldItemData, "DEACTIVATED");
        }

        switchIsDown = isDown;

        StartCoroutine(PlayDryerAnimation());
    }

    private IEnumerator PlayDryerAnimation()
    {
        // Only one request can wait; later ones are dropped, and the waiting one reads
        // switchIsDown when it runs, so the latest state wins.
        if (animInQueue)
        {
            yield break;
        }

        if (isAnimating)
        {
            animInQueue = true;
        }

        troyMachine = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<TroyMachineController>(troyMachineUniqueObjectData);

        // Waits while another swap is playing or the Troy machine is dispensing a prize.
        while (isAnimating || troyMachine.IsDispensingPrize)
        {
            yield return null;
        }

        animInQueue = false;

        // If the switch went down and back up while waiting, the states already match and nothing
        // plays.
        if (switchIsDown != onTroy) 
        {
            onTroy = switchIsDown;
            isAnimating = true;

            // The spinner lever is released and disabled so it is not held during the swap.
            if(troyMachine.SpinnerLever.Grabbable.IsCurrInHand)
            {
                troyMachine.SpinnerLever.Grabbable.CurrInteractableHand.TryRelease();
            }

            troyMachine.SpinnerLever.Grabbable.enabled = false;
            anim.Play(onTroy ? ToTroyAnimClip : ToDryerAnimClip);
            // The same clip length is used as the wait for both directions.
            yield return new WaitForSeconds(washerAndDryerSwapAnimClip.length);

            dryer.DoorHinge.Grabbable.enabled = true;
            dryer.LintTrapHinge.Grabbable.enabled = true;
            washer.DoorHinge.Grabbable.enabled = true;
            troyMachine.SpinnerLever.Grabbable.enabled = true;
            isAnimating = false;

            // Buttons are unlocked only on returning to the dryer; after a swap to Troy they stay
            // locked from CloseAllWasherDryerHinges.
            if (!onTroy)
            {
                washer.SetButtonState(WashingMachineController.ButtonState.Unlocked);
                dryer.SetButtonState(DryerController.ButtonState.Unlocked);
            }
        }
    }

    [ContextMenu("Allow Swapping Machines")]
    public void AllowSwap()
    {
        canSwap = true;
        errorText.gameObject.SetActive(false);
        troyText.gameObject.SetActive(true);

        // If the switch was already lowered before swapping was allowed, the lowered handling runs
        // now so that attempt proceeds.
        if(troySwitch.IsLowerLocked && !onTroy)
        {
            TroySwitch_OnLowerLocked(troySwitch, false);
        }
    }
}
