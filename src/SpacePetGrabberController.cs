/*
 * Shoots a tongue-like uvula from a mouth point at a target, holds on with a spring pull, and then
 * retracts it. GrabTarget starts an extend coroutine that picks the nearest hit collider on the
 * target, raises its rigidbody's drag and animates the tip out; the grab counts as attached only
 * when the tip arrives. LateUpdate then tracks the grab point and stores the uvula vector and
 * length, releasing the target past a grace period. FixedUpdate uses those stored values to pull
 * the target and the root together.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class SpacePetGrabberController : MonoBehaviour {

    [SerializeField] private float minUvulaLength = 0.02f;
    [SerializeField] private float maxUvulaLength = 0.3f;
    [SerializeField] private float uvulaTensionMultiplier = 200;
    [SerializeField] private float maxUvulaForce = 100;
    [SerializeField] private float uvulaPullRatio = 0.75f;
    [SerializeField] private float uvulaExtendDuration = 0.1f;
    [SerializeField] private float uvulaRetractDuration = 0.07f;
    [SerializeField] private float uvulaBreakGracePeriod = 0.5f;

    [SerializeField] public Rigidbody rootRigidbody;
    
    [SerializeField] private Transform uvulaLocalPoint;
    [SerializeField] private Transform uvulaTip;

    [SerializeField] private AudioSourceHelper uvulaBaseAudio;
    [SerializeField] private AudioSourceHelper uvulaTipAudio;

    [SerializeField] private AudioClip uvulaExtendSound;
    [SerializeField] private AudioClip uvulaAttachSound;
    [SerializeField] private AudioClip uvulaDetachSound;
    [SerializeField] private AudioClip uvulaRetractSound;

    [SerializeField] private ParticleSystem salivaParticles;
    [SerializeField] private Animator mouthAnimator;

    [SerializeField] private AnimationCurve uvulaGrabbingScaleCurve;
    [SerializeField] private AnimationCurve uvulaReleasingScaleCurve;

    /// <summary>
    /// Non-null means a grab is in progress or held; GrabTarget ignores new requests until
    /// ReleaseTarget clears it.
    /// </summary>
    private Transform target;
    public Transform Target {
        get {
            return target;
        }
    }

    private Rigidbody targetRigidbody;
    public Rigidbody TargetRigidbody {
        get {
            return targetRigidbody;
        }
    }

    private PickupableItem targetItem;
    public PickupableItem TargetItem {
        get {
            return targetItem;
        }
    }
    
    /// <summary>
    /// Grab point and attach direction, both kept in the target's local space so they follow it as
    /// it moves and turns.
    /// </summary>
    private Vector3 grabRelPos;
    private Vector3 grabRelNorm;

    private bool isAttachedToTarget;
    public bool IsAttachedToTarget {
        get {
            return isAttachedToTarget;
        }
    }

    private float timeAttachedToTarget;

    /// <summary>
    /// Written each LateUpdate and read by FixedUpdate, which therefore works with the last
    /// rendered frame's geometry.
    /// </summary>
    private Vector3 grabWorldPos;
    private Vector3 uvulaVector;
    private float uvulaLength;

    private float oldTargetDrag;
    private float oldTargetAngularDrag;

    void Start() {
        uvulaTip.position = uvulaLocalPoint.position;
    }

    public void GrabTarget(Transform target) {
        GrabTarget(target, target.position);
    }

    public void GrabTarget(Transform target, Vector3 shootTarget) {
        if (this.target != null) {
            return;
        }

        // Either coroutine may still be running from an earlier grab or its retraction; stopping
        // both keeps two animations from driving the tip at once.
        if (grabCoroutine != null) {
            StopCoroutine(grabCoroutine);
            grabCoroutine = null;
        }

        if (releaseCoroutine != null) {
            StopCoroutine(releaseCoroutine);
            releaseCoroutine = null;
        }

        grabCoroutine = StartCoroutine(GrabTargetAsync(target, shootTarget));
    }

    private Coroutine grabCoroutine;
    private System.Collections.IEnumerator GrabTargetAsync(Transform target, Vector3 shootTarget) {
        this.target = target;
        this.targetItem = target.GetComponent<PickupableItem>();

        // compute grab info
        Vector3 toTarget = shootTarget - uvulaLocalPoint.position;
        float distToTarget = toTarget.magnitude;
        Vector3 dirToTarget = toTarget / distToTarget;

        // All hits along the line are collected so the nearest one belonging to the target can be
        // chosen, skipping anything in front of it.
        RaycastHit[] hits = Physics.RaycastAll(uvulaLocalPoint.position, dirToTarget, distToTarget, -1, QueryTriggerInteraction.Ignore);

        float minHitDist = float.MaxValue;
        Collider nearestHitCollider = null;
        Vector3 hitWorldPos = target.position;
        for (int i = 0; i < hits.Length; i++) {
            if (hits[i].distance < minHitDist && hits[i].collider.transform.IsChildOf(target)) {
                minHitDist = hits[i].distance;
                nearestHitCollider = hits[i].collider;
                hitWorldPos = hits[i].point;
            }
        }

        if (nearestHitCollider != null) {
            targetRigidbody = nearestHitCollider.attachedRigidbody;
        } else {
            targetRigidbody = target.GetComponent<Rigidbody>();
        }

        // modifify target rigidbody to be more grabbable
        if (targetRigidbody != null) {
            // The target becomes the rigidbody's transform, so grabRelPos below is in the same
            // local space as centerOfMass.
            this.target = target = targetRigidbody.transform;
            oldTargetDrag = targetRigidbody.drag;
            oldTargetAngularDrag = targetRigidbody.angularDrag;
            targetRigidbody.drag = 1.5f;
            targetRigidbody.angularDrag = 3;
        }

        grabRelPos = target.InverseTransformPoint(hitWorldPos);
        
        salivaParticles.Play();
        uvulaBaseAudio.Play(uvulaExtendSound);
        mouthAnimator.SetBool("OpenMouth", true);

        // animate uvula to target
        isAttachedToTarget = false;
        float progress = 0;
        while (progress < 1) {
            // Unity's null check is true for a destroyed target, which cancels the grab.
            if (target == null) {
                ReleaseTarget();
                yield break;
            }

            yield return null;
            // Progress grows by frame time divided by the extend time; at 0.1 s and 60 fps, the
            // tip reaches the target after about six frames.
            progress = Mathf.Clamp01(progress + Time.deltaTime / uvulaExtendDuration);
            hitWorldPos = target.TransformPoint(grabRelPos);

            uvulaTip.position = Vector3.Lerp(uvulaLocalPoint.position, hitWorldPos, progress);
            uvulaTip.localScale = Vector3.one * uvulaGrabbingScaleCurve.Evaluate(progress);
            SetUvulaTipDirection(hitWorldPos - uvulaLocalPoint.position);
        }
        isAttachedToTarget = true;
        timeAttachedToTarget = 0;

        // compute attachment properties
        if (targetRigidbody != null && grabRelPos != targetRigidbody.centerOfMass) {
            grabRelNorm = (grabRelPos - targetRigidbody.centerOfMass).normalized;
        } else {
            grabRelNorm = target.InverseTransformDirection((uvulaLocalPoint.position - hitWorldPos).normalized);
        }

        uvulaTipAudio.Play(uvulaAttachSound);

        grabCoroutine = null;
    }

    public void ReleaseTarget() {
        // ReferenceEquals lets a destroyed but still referenced target through, so release and
        // retraction still run after the target is gone.
        if (ReferenceEquals(this.target, null)) {
            return;
        }

        if (grabCoroutine != null) {
            StopCoroutine(grabCoroutine);
            grabCoroutine = null;
        }

        if (releaseCoroutine != null) {
            StopCoroutine(releaseCoroutine);
            releaseCoroutine = null;
        }

        releaseCoroutine = StartCoroutine(ReleaseTargetAsync());
    }

    private Coroutine releaseCoroutine;
    private System.Collections.IEnumerator ReleaseTargetAsync() {
        // Captured before target is cleared; if the target has been destroyed, the tip's current
        // spot is used instead.
        Vector3 lastGrabWorldPos = target != null ? target.TransformPoint(grabRelPos) : uvulaTip.position;

        // revert target rigidbody
        if (targetRigidbody != null) {
            targetRigidbody.drag = oldTargetDrag;
            targetRigidbody.angularDrag = oldTargetAngularDrag;
        }

        // State is cleared at once rather than after the animation, so LateUpdate and FixedUpdate
        // stop pulling and a new GrabTarget is accepted during retraction.
        target = null;
        targetRigidbody = null;
        targetItem = null;
        isAttachedToTarget = false;
        timeAttachedToTarget = 0;
        grabRelPos = Vector3.zero;
        grabRelNorm = Vector3.zero;
        
        uvulaTipAudio.Play(uvulaDetachSound);
        
        // animate uvula retraction
        float progress = 0;
        while (progress < 1) {
            yield return null;
            progress = Mathf.Clamp01(progress + Time.deltaTime / uvulaRetractDuration);

            uvulaTip.position = Vector3.Lerp(lastGrabWorldPos, uvulaLocalPoint.position, progress);
            uvulaTip.localScale = Vector3.one * uvulaReleasingScaleCurve.Evaluate(progress);
            SetUvulaTipDirection(lastGrabWorldPos - uvulaLocalPoint.position);
        }

        salivaParticles.Play();
        uvulaBaseAudio.Play(uvulaRetractSound);
        mouthAnimator.SetBool("OpenMouth", false);
    }

    private void SetUvulaTipDirection(Vector3 direction) {
        // Resetting to the parent's rotation first makes the result independent of the previous
        // frame; the tip's down axis is then turned onto the given direction.
        uvulaTip.localRotation = Quaternion.identity;
        uvulaTip.rotation = Quaternion.FromToRotation(-uvulaTip.up, direction) * uvulaTip.rotation;
    }

    void LateUpdate() {
        // compute materials for FixedUpdate
        if (this.target != null && isAttachedToTarget) {
            // increment breaking timer
            timeAttachedToTarget += Time.deltaTime;

            // compute uvula forces
            grabWorldPos = target.TransformPoint(grabRelPos);
            uvulaVector = grabWorldPos - uvulaLocalPoint.position;
            uvulaLength = uvulaVector.magnitude;

            bool shouldBreak = false;
            // Breaking is checked only after the grace period, so the stretch right after
            // attaching cannot snap the hold.
            if (timeAttachedToTarget > uvulaBreakGracePeriod) {
                // The hold breaks when the uvula is longer than maxUvulaLength, or when the grab
                // point lies on the side of the mouth that this object's up axis points to.
                if (uvulaLength > maxUvulaLength || Vector3.Dot(uvulaVector, transform.up) > 0) {
                    shouldBreak = true;
                }
            }

            if (shouldBreak) {
                ReleaseTarget();
            } else {
                uvulaTip.position = target.TransformPoint(grabRelPos);
                SetUvulaTipDirection(-target.TransformDirection(grabRelNorm));
            }
        }
    }

    void FixedUpdate() {
        if (this.target != null && isAttachedToTarget) {
            // compute tension coefficient
            float forceCoef = Mathf.Sqrt(Mathf.Max(0, uvulaLength - minUvulaLength)) * uvulaTensionMultiplier;
            float targetForceMag = Mathf.Min(forceCoef * uvulaPullRatio, maxUvulaForce);
            float rootForceMag = Mathf.Min(forceCoef * (1 - uvulaPullRatio), maxUvulaForce);

            // apply uvula forces
            if (targetRigidbody != null && !targetRigidbody.isKinematic) {
                // uvulaVector is not normalized, so the applied force also scales with length:
                // 0.27 * 75 is about 20. The target is pulled toward the mouth, and the root
                // toward the grab point.
                targetRigidbody.AddForceAtPosition(-uvulaVector * targetForceMag, grabWorldPos, ForceMode.Force);
            }

            if (rootRigidbody != null && !rootRigidbody.isKinematic) {
                rootRigidbody.AddForceAtPosition(uvulaVector * rootForceMag, uvulaLocalPoint.position, ForceMode.Force);
            }
        }
    }
}
