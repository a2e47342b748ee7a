/*
 * A lockable box whose dial can only be worked while the box itself is held; turning the dial into
 * its upper lock opens the box a single time. Grab and release events on the box enable and
 * disable the dial's grabbable. The hinge's upper-lock event runs Unlock, which reports an
 * ACTIVATED world event, swaps the lights, refills the dish attach point, plays the open animation
 * and sound, and locks the dial. Taking the dish out then disables that point and plays the close
 * animation.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class PetriBoxController : MonoBehaviour
{
    [SerializeField] private WorldItem myWorldItem;
    [SerializeField] private GrabbableItem myGrabbable;
    [SerializeField] private GrabbableHinge dialHinge;
    [SerializeField] private GrabbableItem hingeGrabbable;
    [SerializeField] private GameObject unlockedLight;
    [SerializeField] private GameObject lockedLight;
    [SerializeField] private AttachablePoint dishAttachPoint;

    [Header("Animation")]
    [SerializeField] private Animator animator;
    [SerializeField] private string openAnimName;
    [SerializeField] private string closeAnimName;

    [Header("Audio")]
    [SerializeField] private AudioClip openClip;
    [SerializeField] private AudioClip closeClip;

    private float prevDialAngle;
    /// <summary>
    /// One-way: once true, grabs no longer enable the dial and Unlock returns early.
    /// </summary>
    private bool isUnlocked;

    private void OnEnable()
    {
        myGrabbable.OnGrabbed += BoxGrabbed;
        myGrabbable.OnReleased += BoxReleased;
        dialHinge.OnUpperLocked += Unlock;
        dishAttachPoint.OnObjectWasDetached += DishDetached;
    }

    private void OnDisable()
    {
        myGrabbable.OnGrabbed -= BoxGrabbed;
        myGrabbable.OnReleased -= BoxReleased;
        dialHinge.OnUpperLocked -= Unlock;
        dishAttachPoint.OnObjectWasDetached -= DishDetached;
    }

    private void Start()
    {
        lockedLight.SetActive(true);
        unlockedLight.SetActive(false);
        // The dial starts ungrabbable until the box is grabbed.
        hingeGrabbable.enabled = false;
    }

	private void Unlock(GrabbableHinge hinge, bool isInitial)
    {
        // Lock reports flagged as initial are ignored, and so is any lock after the first unlock.
        if (isInitial == true || isUnlocked == true)
        {
            return;
        }

        if (myWorldItem != null)
        {
            WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "ACTIVATED");
        }

        isUnlocked = true;

        lockedLight.SetActive(false);
        unlockedLight.SetActive(true);

        dishAttachPoint.RefillOneItem();
        animator.Play(openAnimName);
        AudioManager.Instance.Play(openClip, transform);

        // A hand holding the dial is made to let go before the dial's grabbable is turned off.
        if (hingeGrabbable.IsCurrInHand)
        {
            hingeGrabbable.CurrInteractableHand.TryRelease(true, true);
        }

        hingeGrabbable.enabled = false;
        dialHinge.LockUpper();
    }

    private void BoxGrabbed(GrabbableItem grabbable)
    {
        if (isUnlocked == false)
        {
            hingeGrabbable.enabled = true;
        }
    }

    private void BoxReleased(GrabbableItem grabbable)
    {
        // While locked, releasing the box also drops and disables the dial.
        if (isUnlocked == false)
        {
            if (hingeGrabbable.IsCurrInHand)
            {
                hingeGrabbable.CurrInteractableHand.TryRelease(true, true);
            }

            hingeGrabbable.enabled = false;
        }
    }

    private void DishDetached(AttachablePoint point, AttachableItem item)
    {
        // The point is switched off after a removal, and nothing here turns it back on.
        dishAttachPoint.enabled = false;
        animator.Play(closeAnimName);
        AudioManager.Instance.Play(closeClip, transform);
    }
}
