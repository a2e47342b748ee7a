using System.Collections;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;

// Token: 0x020002E3 RID: 739
public class FrebsMenuController : MonoBehaviour
{
    // Token: 0x17000851 RID: 2129
    // (get) Token: 0x0600177B RID: 6011 RVA: 0x000A1B6F File Offset: 0x0009FF6F
    private Vector3 castDirection
    {
        get
        {
            // Points from castPoint1 to castPoint2. The spawn check sweeps the capsule along this
            // axis for the distance between the two points.
            return this.castPoint2.position - this.castPoint1.position;
        }
    }

    // Token: 0x0600177C RID: 6012 RVA: 0x000A1B88 File Offset: 0x0009FF88
    private void OnEnable()
    {
        // Built from fFFClips every time the component is enabled.
        this.fFFSequence = new ElementSequence<AudioClip>(this.fFFClips);
        this.highlightMesh.enabled = false;
        this.menuActive = false;
        this.controller0 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].TrackedController;
        this.controller1 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[1].TrackedController;
        this.activeController = this.controller0;
    }

    // Token: 0x0600177D RID: 6013 RVA: 0x000A1BF4 File Offset: 0x0009FFF4
    private IEnumerator Start()
    {
        // The window stays active for 0.1 s after Start before it is hidden.
        yield return new WaitForSeconds(0.1f);
        this.windowObj.SetActive(false);
        yield break;
    }

    // Token: 0x0600177E RID: 6014 RVA: 0x000052B0 File Offset: 0x000034B0
    private void Awake()
    {
    }

    // Token: 0x0600177F RID: 6015 RVA: 0x000A1C10 File Offset: 0x000A0010
    private void Update()
    {
        // While paused, the highlight is hidden and no menu input is read. A press or release that
        // happens during the pause is never seen here.
        if (LanlaLinStorage.Instance.MasterHMDAndInputController.IsPaused)
        {
            this.highlightMesh.enabled = false;
            return;
        }
        // Holding the menu button on controller 0, or the test key, takes priority over controller
        // 1. The active controller stays the last one chosen until the other one is held.
        if (this.controller0.GetButton(TrackedController.ControllerButton.Menu) || Input.GetKey(this.testKey))
        {
            this.activeController = this.controller0;
        }
        else if (this.controller1.GetButton(TrackedController.ControllerButton.Menu))
        {
            this.activeController = this.controller1;
        }
        bool flag = false;
        // A press while the menu is open hides the window and stops the hand routine at once. The
        // matching release then runs the close branch, because menuActive is still true.
        if ((flag && Input.GetKeyDown(this.testKey)) || (this.activeController && this.activeController.GetButtonDown(TrackedController.ControllerButton.Menu)))
        {
            this.controller0 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].TrackedController;
            this.controller1 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[1].TrackedController;
            if (this.windowObj.activeSelf)
            {
                this.windowObj.SetActive(false);
            }
            if (this.demonHandRoutine != null)
            {
                base.StopCoroutine(this.demonHandRoutine);
            }
            // The placement preview appears only when the press could open a menu, not when it is
            // closing one.
            if (!this.menuActive)
            {
                this.highlightMesh.enabled = true;
            }
        }
        if ((flag && Input.GetKey(this.testKey)) || (this.activeController && this.activeController.GetButton(TrackedController.ControllerButton.Menu)))
        {
            this.UpdateSpawnLocationCheck();
            // The material is swapped only when validity changes. Both flags start false, so an
            // invalid first placement keeps whatever material the mesh already had.
            if (this.lastFrameIsValidSpawnLocation != this.isValidSpawnLocation)
            {
                this.highlightMesh.material = (this.isValidSpawnLocation ? this.greenHighlight : this.redHighlight);
                this.lastFrameIsValidSpawnLocation = this.isValidSpawnLocation;
            }
        }
        // On release: an open menu closes. Otherwise the placement is checked again and the menu
        // opens only if the capsule is clear.
        if ((flag && Input.GetKeyUp(this.testKey)) || (this.activeController && this.activeController.GetButtonUp(TrackedController.ControllerButton.Menu)))
        {
            this.highlightMesh.enabled = false;
            if (this.menuActive)
            {
                this.menuActive = false;
                this.stingerAudioSourceHelper.Stop();
                this.fFFAudioSourceHelper.Stop();
                // Stopping this prevents the delayed line from playing after a close that comes
                // within 2 s of opening.
                if (this.delayedFFFRoutine != null)
                {
                    base.StopCoroutine(this.delayedFFFRoutine);
                }
                AudioManager.Instance.Play(this.closeClip, this.castPoint2.position, 1f, 1f);
                return;
            }
            // Checked again because the held-button branch above does not run on the release
            // frame, so this uses the pose at release.
            this.UpdateSpawnLocationCheck();
            if (this.isValidSpawnLocation)
            {
                this.menuActive = true;
                // Any earlier hand routine is stopped so that two routines never drive the same
                // window.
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

    // Token: 0x06001780 RID: 6016 RVA: 0x000A1F00 File Offset: 0x000A0300
    private void UpdateSpawnLocationCheck()
    {
        // The menu is placed spawnDistance (0.3 m by default) along the controller's forward axis.
        // Only the yaw is kept, so a tilted controller still gives an upright window.
        base.transform.position = this.activeController.transform.position + this.activeController.transform.forward * this.spawnDistance;
        base.transform.eulerAngles = new Vector3(0f, this.activeController.transform.rotation.eulerAngles.y, 0f);
        // Valid only when a capsule of radius castRadius, swept from castPoint1 toward castPoint2,
        // hits nothing on castLayer. Triggers are ignored. A collider the capsule already overlaps
        // at its start is not reported by CapsuleCast.
        this.isValidSpawnLocation = !Physics.CapsuleCast(this.castPoint1.position, this.castPoint2.position, this.castRadius, this.castDirection, Vector3.Distance(this.castPoint1.position, this.castPoint2.position), this.castLayer, QueryTriggerInteraction.Ignore);
    }

    // Token: 0x06001781 RID: 6017 RVA: 0x000A1FB0 File Offset: 0x000A03B0
    private IEnumerator DemonHandExtendRoutine()
    {
        this.windowObj.SetActive(true);
        // Makes sure at least one item is attached, so that index 0 below exists.
        if (this.burritoAttachPoint.AttachedItems.Count == 0)
        {
            this.burritoAttachPoint.RefillOneItemImmediate();
        }
        yield return null;
        // The item cannot be taken while the hand is extending.
        this.burritoAttachPoint.AttachedItems[0].PickupableItem.enabled = false;
        this.frebsWindowAnimator.Play("DemonHand_Extend");
        // The item becomes grabbable partway through the extend clip, at length × 0.4 − 0.3 s. For
        // a 2 s clip that is 0.5 s. A clip of 0.75 s or less gives zero or a negative value, and
        // the item unlocks on the next frame.
        yield return new WaitForSeconds(this.frebsWindowAnimationExtend.length * 0.4f - 0.3f);
        this.burritoAttachPoint.AttachedItems[0].PickupableItem.enabled = true;
        // The hand stays out until every attached item has been removed.
        while (this.burritoAttachPoint.AttachedItems.Count > 0)
        {
            yield return null;
        }
        this.frebsWindowAnimator.Play("DemonHand_Retract");
        yield return new WaitForSeconds(this.frebsWindowAnimationRetract.length);
        this.windowObj.SetActive(false);
        // Only the first portal particle system is played.
        this.portalParticleSystems[0].Play();
        // Clearing both values lets the next release open a new menu.
        this.menuActive = false;
        this.demonHandRoutine = null;
        yield break;
    }

    // Token: 0x06001783 RID: 6019 RVA: 0x00005474 File Offset: 0x00003674
    private IEnumerator DelayedFFFLine()
    {
        yield return new WaitForSeconds(2f);
        this.fFFAudioSourceHelper.Play(this.fFFSequence.GetNext());
        yield break;
    }

    // Token: 0x06001784 RID: 6020 RVA: 0x000A1FC0 File Offset: 0x000A03C0
    private void Reset()
    {
        // Unity calls Reset in the editor. It fills only the references that are still empty.
        if (this.portalParticleSystems.Length == 0)
        {
            this.portalParticleSystems = base.GetComponentsInChildren<ParticleSystem>();
        }
        if (this.burritoAttachPoint == null)
        {
            this.burritoAttachPoint = base.GetComponentInChildren<AttachablePoint>();
        }
    }

    // Token: 0x06001785 RID: 6021 RVA: 0x000A2008 File Offset: 0x000A0408
    private void OnDrawGizmos()
    {
        // The gizmo outlines the cast: a sphere at each end, plus rays from castPoint1 offset by
        // the radius along four world axes.
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(this.castPoint1.position, this.castRadius);
        Gizmos.DrawRay(this.castPoint1.position, this.castDirection);
        Gizmos.DrawWireSphere(this.castPoint2.position, this.castRadius);
        Gizmos.DrawRay(this.castPoint1.position + Vector3.up * this.castRadius, this.castDirection);
        Gizmos.DrawRay(this.castPoint1.position + Vector3.left * this.castRadius, this.castDirection);
        Gizmos.DrawRay(this.castPoint1.position + Vector3.right * this.castRadius, this.castDirection);
        Gizmos.DrawRay(this.castPoint1.position + Vector3.down * this.castRadius, this.castDirection);
    }

    // Token: 0x04001609 RID: 5641
    private const string ANIMSTATE_HAND_EXTEND = "DemonHand_Extend";

    // Token: 0x0400160A RID: 5642
    private const string ANIMSTATE_HAND_RETRACT = "DemonHand_Retract";

    // Token: 0x0400160B RID: 5643
    [Header("Highlight")]
    [SerializeField]
    private MeshRenderer highlightMesh;

    // Token: 0x0400160C RID: 5644
    [SerializeField]
    private Material greenHighlight;

    // Token: 0x0400160D RID: 5645
    [SerializeField]
    private Material redHighlight;

    // Token: 0x0400160E RID: 5646
    private bool isValidSpawnLocation;

    // Token: 0x0400160F RID: 5647
    private bool lastFrameIsValidSpawnLocation;

    // Token: 0x04001610 RID: 5648
    [Header("Config")]
    [SerializeField]
    private float spawnDistance = 0.3f;

    // Token: 0x04001611 RID: 5649
    [Header("FF Freb's Window")]
    [SerializeField]
    private GameObject windowObj;

    // Token: 0x04001612 RID: 5650
    [SerializeField]
    private AttachablePoint burritoAttachPoint;

    // Token: 0x04001613 RID: 5651
    [SerializeField]
    private Animator frebsWindowAnimator;

    // Token: 0x04001614 RID: 5652
    [SerializeField]
    private AnimationClip frebsWindowAnimationExtend;

    // Token: 0x04001615 RID: 5653
    [SerializeField]
    private AnimationClip frebsWindowAnimationRetract;

    // Token: 0x04001616 RID: 5654
    [SerializeField]
    [Header("Portal")]
    private ParticleSystem[] portalParticleSystems;

    // Token: 0x04001617 RID: 5655
    [Header("Capsule Cast Settings")]
    [SerializeField]
    private Transform castPoint1;

    // Token: 0x04001618 RID: 5656
    [SerializeField]
    private Transform castPoint2;

    // Token: 0x04001619 RID: 5657
    [SerializeField]
    private LayerMask castLayer;

    // Token: 0x0400161A RID: 5658
    [SerializeField]
    private float castRadius = 0.4f;

    // Token: 0x0400161B RID: 5659
    private KeyCode testKey = KeyCode.B;

    // Token: 0x0400161C RID: 5660
    private TrackedController controller0;

    // Token: 0x0400161D RID: 5661
    private TrackedController controller1;

    // Token: 0x0400161E RID: 5662
    private TrackedController activeController;

    // Token: 0x0400161F RID: 5663
    [SerializeField]
    [Header("Audio")]
    private AudioClip openClip;

    // Token: 0x04001620 RID: 5664
    [SerializeField]
    private AudioClip closeClip;

    // Token: 0x04001621 RID: 5665
    [SerializeField]
    private AudioSourceHelper stingerAudioSourceHelper;

    // Token: 0x04001622 RID: 5666
    [SerializeField]
    private AudioClip musicStinger;

    // Token: 0x04001623 RID: 5667
    [SerializeField]
    private AudioSourceHelper fFFAudioSourceHelper;

    // Token: 0x04001624 RID: 5668
    [SerializeField]
    private AudioClip[] fFFClips;

    // Token: 0x04001625 RID: 5669
    private Coroutine demonHandRoutine;

    // Token: 0x04001626 RID: 5670
    private Coroutine delayedFFFRoutine;

    // Token: 0x04001627 RID: 5671
    private bool menuActive;

    // Token: 0x04001628 RID: 5672
    private ElementSequence<AudioClip> fFFSequence;
}
