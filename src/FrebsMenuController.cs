/*
 * Lets the player hold a controller's Menu button to preview a spot in front of that hand, then
 * release to open a window there from which a hand offers an item. While the button is held,
 * UpdateSpawnLocationCheck moves this object ahead of the controller and capsule casts to test for
 * free space, and Update tints the highlight green or red to match. On release over free space,
 * Update starts DemonHandExtendRoutine and DelayedFFFLine and plays the open sounds. Releasing
 * again while the menu is open stops the audio instead. menuActive and the two coroutine handles
 * are the state that Update and the routines share.
 */
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;

public class FrebsMenuController : MonoBehaviour
{
    private Vector3 castDirection
    {
        get
        {
            // Runs from castPoint1 to castPoint2; its length is the distance the capsule cast
            // sweeps.
            return this.castPoint2.position - this.castPoint1.position;
        }
    }

    private void OnEnable()
    {
        // Rebuilt on each enable from the serialized clips, so the line order starts over after
        // the object is disabled.
        this.fFFSequence = new ElementSequence<AudioClip>(this.fFFClips);
        this.highlightMesh.enabled = false;
        this.menuActive = false;
        this.controller0 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].TrackedController;
        this.controller1 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[1].TrackedController;
        // Until a Menu button is held, controller0 is the hand that drives placement.
        this.activeController = this.controller0;
    }

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.1f);
        this.windowObj.SetActive(false);
        yield break;
    }

    private void Awake()
    {
    }

    private void Update()
    {
        // While paused, the highlight is hidden and no button edge is handled, so a press or
        // release made during a pause is lost.
        if (LanlaLinStorage.Instance.MasterHMDAndInputController.IsPaused)
        {
            this.highlightMesh.enabled = false;
            return;
        }
        // Whichever hand holds Menu becomes active, and controller0 wins if both do. Holding the
        // test key also selects controller0.
        if (this.controller0.GetButton(TrackedController.ControllerButton.Menu) || Input.GetKey(this.testKey))
        {
            this.activeController = this.controller0;
        }
        else if (this.controller1.GetButton(TrackedController.ControllerButton.Menu))
        {
            this.activeController = this.controller1;
        }
        bool testKeyEnabled = false;
        if ((testKeyEnabled && Input.GetKeyDown(this.testKey)) || (this.activeController && this.activeController.GetButtonDown(TrackedController.ControllerButton.Menu)))
        {
            // Controllers are fetched again on each press so that the most recent hand objects are
            // used.
            this.controller0 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].TrackedController;
            this.controller1 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[1].TrackedController;
            if (this.windowObj.activeSelf)
            {
                this.windowObj.SetActive(false);
            }
            // A press stops the hand routine partway through, and menuActive keeps the value it
            // had.
            if (this.demonHandRoutine != null)
            {
                base.StopCoroutine(this.demonHandRoutine);
            }
            // The preview shows only when no menu is open, so a press while one is open just leads
            // to the close on release.
            if (!this.menuActive)
            {
                this.highlightMesh.enabled = true;
            }
        }
        if ((testKeyEnabled && Input.GetKey(this.testKey)) || (this.activeController && this.activeController.GetButton(TrackedController.ControllerButton.Menu)))
        {
            this.UpdateSpawnLocationCheck();
            // The material is swapped only when validity changes. Both flags start false, so a
            // first invalid result keeps the renderer's current material.
            if (this.lastFrameIsValidSpawnLocation != this.isValidSpawnLocation)
            {
                this.highlightMesh.material = (this.isValidSpawnLocation ? this.greenHighlight : this.redHighlight);
                this.lastFrameIsValidSpawnLocation = this.isValidSpawnLocation;
            }
        }
        if ((testKeyEnabled && Input.GetKeyUp(this.testKey)) || (this.activeController && this.activeController.GetButtonUp(TrackedController.ControllerButton.Menu)))
        {
            this.highlightMesh.enabled = false;
            // When a menu is open, the release closes it and skips placement.
            if (this.menuActive)
            {
                this.menuActive = false;
                this.stingerAudioSourceHelper.Stop();
                this.fFFAudioSourceHelper.Stop();
                if (this.delayedFFFRoutine != null)
                {
                    base.StopCoroutine(this.delayedFFFRoutine);
                }
                AudioManager.Instance.Play(this.closeClip, this.castPoint2.position, 1f, 1f);
                return;
            }
            // Validity is checked again at release, so the pose at the moment of release decides.
            this.UpdateSpawnLocationCheck();
            if (this.isValidSpawnLocation)
            {
                this.menuActive = true;
                if (this.demonHandRoutine != null)
                {
                    base.StopCoroutine(this.demonHandRoutine);
                }
                this.demonHandRoutine = base.StartCoroutine(this.DemonHandExtendRoutine());
                AudioManager.Instance.Play(this.openClip, this.castPoint2.position, 1f, 1f);
                this.stingerAudioSourceHelper.Play(this.musicStinger);
                this.delayedFFFRoutine = base.StartCoroutine(this.DelayedFFFLine());
            }
        }
    }

    private void UpdateSpawnLocationCheck()
    {
        // Example: a controller at (0,1,0) facing +z with spawnDistance 0.3 puts this object at
        // (0,1,0.3).
        base.transform.position = this.activeController.transform.position + this.activeController.transform.forward * this.spawnDistance;
        // Only the controller's yaw is used, so the object stays upright whatever the hand's pitch
        // or roll.
        base.transform.eulerAngles = new Vector3(0f, this.activeController.transform.rotation.eulerAngles.y, 0f);
        // Any hit on castLayer between the two points, with triggers ignored, marks the spot
        // invalid.
        this.isValidSpawnLocation = !Physics.CapsuleCast(this.castPoint1.position, this.castPoint2.position, this.castRadius, this.castDirection, Vector3.Distance(this.castPoint1.position, this.castPoint2.position), this.castLayer, QueryTriggerInteraction.Ignore);
    }

    private IEnumerator DemonHandExtendRoutine()
    {
        this.windowObj.SetActive(true);
        // Refilling when the point is empty means AttachedItems[0] exists when it is read below.
        if (this.burritoAttachPoint.AttachedItems.Count == 0)
        {
            this.burritoAttachPoint.RefillOneItemImmediate();
        }
        // Waits one frame before the new item is touched.
        yield return null;
        // The item can't be picked up until the extend animation is partway through.
        this.burritoAttachPoint.AttachedItems[0].PickupableItem.enabled = false;
        this.frebsWindowAnimator.Play("DemonHand_Extend");
        // Example: a 2 s extend clip gives 2*0.4-0.3 = 0.5 s. A clip of 0.75 s or shorter gives a
        // delay of zero or less.
        yield return new WaitForSeconds(this.frebsWindowAnimationExtend.length * 0.4f - 0.3f);
        this.burritoAttachPoint.AttachedItems[0].PickupableItem.enabled = true;
        // Polls every frame until the item has been taken off the point.
        while (this.burritoAttachPoint.AttachedItems.Count > 0)
        {
            yield return null;
        }
        this.frebsWindowAnimator.Play("DemonHand_Retract");
        yield return new WaitForSeconds(this.frebsWindowAnimationRetract.length);
        this.windowObj.SetActive(false);
        // Plays only the first portal particle system.
        this.portalParticleSystems[0].Play();
        this.menuActive = false;
        // Clearing the handle stops Update from later stopping a routine that has already
        // finished.
        this.demonHandRoutine = null;
        yield break;
    }

    private IEnumerator DelayedFFFLine()
    {
        yield return new WaitForSeconds(2f);
        // Plays the next clip from the sequence that OnEnable built, two seconds after opening,
        // unless a close stops it first.
        this.fFFAudioSourceHelper.Play(this.fFFSequence.GetNext());
        yield break;
    }

    /// <summary>
    /// In the editor, fills empty references from the children of this object.
    /// </summary>
    private void Reset()
    {
        if (this.portalParticleSystems.Length == 0)
        {
            this.portalParticleSystems = base.GetComponentsInChildren<ParticleSystem>();
        }
        if (this.burritoAttachPoint == null)
        {
            this.burritoAttachPoint = base.GetComponentInChildren<AttachablePoint>();
        }
    }

    /// <summary>
    /// Draws a sphere at each end of the cast and rays along it, four of them offset by the radius
    /// to outline the capsule.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(this.castPoint1.position, this.castRadius);
        Gizmos.DrawRay(this.castPoint1.position, this.castDirection);
        Gizmos.DrawWireSphere(this.castPoint2.position, this.castRadius);
        Gizmos.DrawRay(this.castPoint1.position + Vector3.up * this.castRadius, this.castDirection);
        Gizmos.DrawRay(this.castPoint1.position + Vector3.left * this.castRadius, this.castDirection);
        Gizmos.DrawRay(this.castPoint1.position + Vector3.right * this.castRadius, this.castDirection);
        Gizmos.DrawRay(this.castPoint1.position + Vector3.down * this.castRadius, this.castDirection);
    }

    private const string ANIMSTATE_HAND_EXTEND = "DemonHand_Extend";

    private const string ANIMSTATE_HAND_RETRACT = "DemonHand_Retract";

    [Header("Highlight")]
    [SerializeField]
    private MeshRenderer highlightMesh;

    [SerializeField]
    private Material greenHighlight;

    [SerializeField]
    private Material redHighlight;

    /// <summary>
    /// Result of the latest capsule cast. It decides both the highlight colour and whether a
    /// release opens the menu.
    /// </summary>
    private bool isValidSpawnLocation;

    private bool lastFrameIsValidSpawnLocation;

    [Header("Config")]
    [SerializeField]
    private float spawnDistance = 0.3f;

    [Header("FF Freb's Window")]
    [SerializeField]
    private GameObject windowObj;

    [SerializeField]
    private AttachablePoint burritoAttachPoint;

    [SerializeField]
    private Animator frebsWindowAnimator;

    [SerializeField]
    private AnimationClip frebsWindowAnimationExtend;

    [SerializeField]
    private AnimationClip frebsWindowAnimationRetract;

    [SerializeField]
    [Header("Portal")]
    private ParticleSystem[] portalParticleSystems;

    [Header("Capsule Cast Settings")]
    [SerializeField]
    private Transform castPoint1;

    [SerializeField]
    private Transform castPoint2;

    [SerializeField]
    private LayerMask castLayer;

    [SerializeField]
    private float castRadius = 0.4f;

    /// <summary>
    /// The test key only matters through the GetKey check that selects controller0.
    /// </summary>
    private KeyCode testKey = KeyCode.B;

    private TrackedController controller0;

    private TrackedController controller1;

    private TrackedController activeController;

    [SerializeField]
    [Header("Audio")]
    private AudioClip openClip;

    [SerializeField]
    private AudioClip closeClip;

    [SerializeField]
    private AudioSourceHelper stingerAudioSourceHelper;

    [SerializeField]
    private AudioClip musicStinger;

    [SerializeField]
    private AudioSourceHelper fFFAudioSourceHelper;

    [SerializeField]
    private AudioClip[] fFFClips;

    private Coroutine demonHandRoutine;

    private Coroutine delayedFFFRoutine;

    /// <summary>
    /// Set when a release opens the window. Cleared by a closing release or when the hand routine
    /// ends.
    /// </summary>
    private bool menuActive;

    private ElementSequence<AudioClip> fFFSequence;
}
