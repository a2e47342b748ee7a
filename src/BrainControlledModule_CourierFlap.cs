/*
 * Flies a courier body from a resting point to a delivery point, drops spawned copies of the given
 * prefabs there with sound and particles, then flies back and hides itself. DeliverItemsTo shows
 * the body and starts DeliveryRoutine, which runs a MoveAndLookAtTargetRoutine flight, then
 * SpawnItemsRoutine, then a second flight back. The requesting brain effect is completed after the
 * items are spawned, before the return flight starts. While the body is shown, Update turns it
 * about the vertical axis toward lookAtTarget; each flight points this at its target and then back
 * at the HMD camera. Start must have run before a delivery, since it resolves the resting
 * transform that the return flight uses.
 */
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using System.Collections;
using LanlaLin.Brain;

public class BrainControlledModule_CourierFlap : BrainControlledModule
{
    [SerializeField, Header("References")]
    private UniqueObjectData courierFlapRestingPosition;

    /// <summary>
    /// Resolved in Start from courierFlapRestingPosition; the module is placed here at start and
    /// flies back here after every delivery.
    /// </summary>
    private Transform resetingPosition;

    [SerializeField]
    private Animator animator;
    [SerializeField]
    private GameObject bodyRoot;
    [SerializeField]
    private Collider bodyCollider;

    [SerializeField, Header("VFX")]
    private ParticleSystem dropPFX;
    [SerializeField]
    private ParticleSystem droppedItemHitPFX;

    [SerializeField, Header("SFX")]
    private AudioClip dropClip;
    [SerializeField]
    private AudioClip deliveredVOClip;
    [SerializeField]
    private AudioSourceHelper _VO_Preset;
    [SerializeField]
    private AudioSourceHelper motionAudioSourceHelper;

    /// <summary>
    /// Target Update turns the body toward; while it is null or destroyed, no turning happens.
    /// </summary>
    private Transform lookAtTarget;
    private Vector3 lookAtPosition;
    [SerializeField, Header("Config")]
    private float turnSpeed = 6;
    /// <summary>
    /// Seconds for each flight leg, so a delivery spends twice this in flight plus the time of its
    /// drops.
    /// </summary>
    [SerializeField]
    private float computerBasedDeliveryTime = 3;
    /// <summary>
    /// HMD camera transform, set only when the storage instance exists at Start; otherwise it stays
    /// null and the body stops turning after its first flight.
    /// </summary>
    private Transform head;
    private Collider[] spawnedItemColliders;
    private CollisionEvents[] spawnedItemCollsionEvents;

    private const string ANIMSTATE_GRAB = "GrabItem";
    private const string ANIMSTATE_DROP = "DropItem";

    public override void Awake()
    {
        base.Awake();
        // Reparented to the scene root so the hit particles stay at the raycast hit point instead
        // of moving with the courier.
        droppedItemHitPFX.transform.parent = droppedItemHitPFX.gameObject.GetSceneRoot();
        // The body stays hidden until DeliverItemsTo shows it.
        bodyRoot.SetActive(false);
    }

    void Start()
    {
        // The HMD camera is only looked up when the storage instance exists, so the look-at target
        // may remain unset.
        if (LanlaLinStorage.no_instantiate_instance != null)
        {
            head = LanlaLinStorage.Instance.MasterHMDAndInputController.HMDCamera.transform;
            lookAtTarget = head;
        }
        resetingPosition = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<Transform>(courierFlapRestingPosition);
        transform.position = resetingPosition.position;
    }

    void Update()
    {
        if (bodyRoot.activeSelf && lookAtTarget)
        {
            lookAtPosition = lookAtTarget.position;
            // Flattening the target to the courier's own height keeps the rotation to yaw only;
            // the zero check below keeps LookRotation from getting a zero vector when the target
            // is straight above or below.
            lookAtPosition.y = transform.position.y;
            if (lookAtPosition - transform.position != Vector3.zero)
            {
                Quaternion lookRotation = Quaternion.LookRotation(lookAtPosition - transform.position);
                // Slerp by deltaTime times turnSpeed eases toward the target: at 60 fps with
                // turnSpeed 6 it covers about 10% of the remaining angle each frame.
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, Time.deltaTime * turnSpeed);
            }
        }
    }

    public void DeliverItemTo(BrainEffectInstance requestingEffect, GameObject item, UniqueObjectData deliveryPoint)
    {
        // Wraps the single item in a one-element array and resolves the delivery point by its
        // unique data; the returned coroutine is not kept.
        DeliverItemsTo(new GameObject[] { item }, UniqueObjectManager.Instance.GetObjectByUniqueObjectData(deliveryPoint).transform, requestingEffect);
    }

    public Coroutine DeliverItemsTo(GameObject[] items, Transform deliveryPoint, BrainEffectInstance requestingEffect = null)
    {
        bodyRoot.SetActive(true);
        return StartCoroutine(DeliveryRoutine(items, deliveryPoint, requestingEffect));
    }

    private IEnumerator DeliveryRoutine(GameObject[] items, Transform deliveryPoint, BrainEffectInstance requestingEffect)
    {
        // The flight gets a null effect so the requesting effect is completed only once, below.
        yield return StartCoroutine(MoveAndLookAtTargetRoutine(deliveryPoint, computerBasedDeliveryTime, CommonCurves.SteepDeceleration, null));
        yield return SpawnItemsRoutine(items);
        if (requestingEffect != null)
        {
            // Completing here lets the brain continue while the courier is still flying back.
            Complete(requestingEffect);
        }
        yield return StartCoroutine(MoveAndLookAtTargetRoutine(resetingPosition, computerBasedDeliveryTime, CommonCurves.SteepAcceleration, null));
        // Hidden again only after the return flight reaches the resting point.
        bodyRoot.SetActive(false);
     }

    private IEnumerator SpawnItemsRoutine(GameObject[] prefabsToSpawn)
    {
        for (int i = 0; i < prefabsToSpawn.Length; i++)
        {
            // Turned off so the downward raycast and the dropped item do not hit the courier's own
            // collider.
            bodyCollider.enabled = false;
            RaycastHit hit;
            // Casts along the gravity direction to place the hit particles on whatever lies below
            // the courier.
            if (Physics.Raycast(transform.position, Physics.gravity, out hit))
            {
                droppedItemHitPFX.transform.position = hit.point;
            }
            AudioManager.Instance.Play(dropClip, transform, 1, 1);
            animator.Play(ANIMSTATE_DROP);
            // The delivered voice line is scheduled to start when the drop clip ends.
            TimeManager.Invoke(PlayDeliveredVO, dropClip.length);

            dropPFX.Play();
            // The item appears 0.35 s into the drop and the second wait covers the rest, so the
            // DELIVERED event comes after both clips: with a 1 s drop clip and a 2 s voice clip,
            // the item spawns at 0.35 s and the event fires at 3 s.
            float clipLengths = dropClip.length + deliveredVOClip.length;
            yield return new WaitForSeconds(0.35f);
            GameObject spawnedItem = (GameObject)Instantiate(prefabsToSpawn[i]);
            spawnedItem.transform.parent = transform.GetTransientSceneRoot();
            spawnedItem.transform.position = transform.position;
            spawnedItem.transform.rotation = transform.rotation;
            droppedItemHitPFX.Play();
            yield return new WaitForSeconds(clipLengths - 0.35f);
            // The event carries the prefab's WorldItem data, not the spawned copy's.
            WorldEventsManager.Instance.EventOccurredSingleItem(prefabsToSpawn[i].GetComponent<WorldItem>().Data, "DELIVERED");
            var targetObjectRB = spawnedItem.GetComponent<Rigidbody>();
            targetObjectRB.useGravity = true;
            targetObjectRB.isKinematic = false;
            // The item starts falling at one second's worth of gravity speed; the loop below waits
            // until its speed drops under that, i.e. until it has hit something and slowed.
            targetObjectRB.velocity = Physics.gravity;
            while ((targetObjectRB.velocity.magnitude >= Physics.gravity.magnitude))
            {
                yield return null;
            }
            // A 0.5 s gap between drops, skipped after the last item.
            if (i < prefabsToSpawn.Length - 1)
            {
                yield return new WaitForSeconds(0.5f);
            }
        }
    }

    private void PlayDeliveredVO()
    {
        AudioManager.Instance.Play(deliveredVOClip, _VO_Preset, transform, 1, 1);
    }

    /// <summary>
    /// Moves the courier from where it is now to target over duration, shaping progress with curve,
    /// and fades a looping motion sound in and out around the move.
    /// </summary>
    IEnumerator MoveAndLookAtTargetRoutine(Transform target, float duration, AnimationCurve curve, BrainEffectInstance requestingEffect)
    {
        lookAtTarget = target;
        float startTime = Time.time;
        float lerp = 0;
        bool fadeOutStarted = false;
        // Fade length is 20% of the duration, capped at 1 s: a 3 s flight fades over 0.6 s, a 10 s
        // flight over 1 s.
        float fadeTime = duration * 0.2f;
        if (fadeTime > 1)
        {
            fadeTime = 1;
        }
        motionAudioSourceHelper.Play();
        motionAudioSourceHelper.ApplyVolumeCurve(CommonCurves.Ease, fadeTime);
        motionAudioSourceHelper.ApplyPitchCurve(CommonCurves.Ease, fadeTime);
        Vector3 initialPosition = transform.position;
        while (lerp < 1)
        {
            // Progress comes from elapsed time, and target.position is read each frame, so a
            // moving target is followed until the end.
            lerp = (Time.time - startTime) / duration;
            transform.position = Vector3.Lerp(initialPosition, target.position, curve.Evaluate(lerp));
            yield return null;
            if (lerp > fadeTime / duration && !fadeOutStarted)
            {
                fadeOutStarted = true;
            }
        }

        // Fades the motion sound out and stops it once the fade has had time to finish.
        motionAudioSourceHelper.ApplyVolumeCurve(CommonCurves.InverseEase, fadeTime);
        motionAudioSourceHelper.ApplyPitchCurve(CommonCurves.InverseEase, fadeTime);
        TimeManager.Invoke(motionAudioSourceHelper.Stop, fadeTime);

        yield return null;
        // After one more frame the courier looks at the HMD camera again.
        lookAtTarget = head;
        if (requestingEffect != null)
        {
            Complete(requestingEffect);
        }
    }
}
