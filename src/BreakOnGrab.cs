/*
 * Breaks an object apart a set time after it is grabbed. The grab starts BreakRoutine, which
 * shakes turnOffOnGrab for breakDelay seconds and pulses haptics on a hand stored by the grab
 * handler. Break then hides the model, activates the cached pieces, moves them to the transient
 * scene root and pushes them outward. A world event follows, then this object is destroyed, after
 * the pieces shrink away if destroyPiecesAfterBreak is set.
 */
using UnityEngine;
using System.Collections;

using LanlaLin;
using LanlaLin.Audio;

public class BreakOnGrab : MonoBehaviour {
    [SerializeField] private GrabbableItem grabbable;
    [SerializeField] private WorldItem worldItem;
    [SerializeField] private GameObject turnOffOnGrab;
    [SerializeField] private Transform piecesRoot;

    [SerializeField] private bool destroyPiecesAfterBreak;
    [SerializeField] private float delayBeforeDestroy = 4.0f;

    [SerializeField, Header("Break Settings")]
    private float breakDelay = 1.5f;
    [SerializeField] private float breakForce = 50f;
    [SerializeField] private bool playerOnly = true;

    [SerializeField] private float maxDistance = 0.01f;
    [SerializeField] private float maxSpeedMultiplier = 50.0f;

    [SerializeField] private AudioClip breakSoundClip;
    [SerializeField] private Transform breakSoundLocation;

    [SerializeField, Header("Shake Settings")]
    private AnimationCurve distanceCurve;
    [SerializeField] private AnimationCurve speedCurve;
    [SerializeField] private AudioClip shakeClip;

    private Transform[] pieces;

    private int hapticsPulseRate = 2000;
    private float hapticsClickLength = .1F;
    private HapticInfoObject hapticObject;
    private HapticsController hapticsController;

    private bool isBreaking;

    private void OnEnable() {
        grabbable.OnGrabbed += Grabbed;
        grabbable.OnReleased += Released;
    }

    private void OnDisable() {
        grabbable.OnGrabbed -= Grabbed;
        grabbable.OnReleased -= Released;
    }

    private void Awake() {
        // Children are cached before the break because Break reparents them, after which
        // piecesRoot no longer lists them.
        pieces = new Transform[piecesRoot.childCount];

        for (int i = 0; i < piecesRoot.childCount; ++i) {
            pieces[i] = piecesRoot.GetChild(i);
        }

        piecesRoot.gameObject.SetActive(false);

        hapticObject = new HapticInfoObject(hapticsPulseRate, hapticsClickLength);
        hapticObject.DeactiveHaptic();
    }

    private void Grabbed(GrabbableItem item) {
        YouseeksHandController noBreak = item.CurrInteractableHand.GetComponent<YouseeksHandController>();

        if (!isBreaking) {
            // With playerOnly set, only a hand without a YouseeksHandController starts the break;
            // isBreaking keeps a second grab from starting another routine.
            if (!playerOnly || (playerOnly && noBreak == null)) {
                StartCoroutine(BreakRoutine());
            }
        }
        
        // The haptics controller is stored only for such hands, so a Youseeks hand gets no shake
        // pulse.
        if (noBreak == null) {
            hapticsController = grabbable.CurrInteractableHand.HapticsController;
        }
    }

    private void Released(GrabbableItem item) {
        if (hapticsController != null && hapticsController.ContainHaptic(hapticObject)) {
            hapticObject.DeactiveHaptic();
            hapticsController.RemoveHaptic(hapticObject);
        }
        hapticsController = null;
    }

    private IEnumerator BreakRoutine() {
        isBreaking = true;
        float startTime = Time.time;
        float endTime = Time.time + breakDelay;
        // Shake amplitude and speed follow the two curves over normalized time t; with the default
        // multipliers, a curve value of 1 gives a 0.01 unit offset and a sine rate of 50.
        float distMult = distanceCurve.Evaluate(0.0f) * maxDistance;
        float speedMult = speedCurve.Evaluate(0.0f) * maxSpeedMultiplier;
        float t = 0.0f;
        AudioManager.Instance.Play(shakeClip, breakSoundLocation, 1.0f, 1.0f);

        while (Time.time < endTime) {
            // Each axis uses the same sine shifted by one and two seconds of time, so the three
            // offsets are out of step and the object jitters instead of sliding along one line.
            turnOffOnGrab.transform.localPosition = new Vector3(
                    Mathf.Sin(Time.time * speedMult) * distMult,
                    Mathf.Sin((Time.time + 1.0f) * speedMult) * distMult,
                    Mathf.Sin((Time.time + 2.0f) * speedMult) * distMult);

            if (hapticsController != null && !hapticsController.ContainHaptic(hapticObject)) {
                hapticObject.Restart();
                hapticsController.AddNewHaptic(hapticObject);
            }

            t = Mathf.InverseLerp(startTime, endTime, Time.time);
            distMult = distanceCurve.Evaluate(t) * maxDistance;
            speedMult = speedCurve.Evaluate(t) * maxSpeedMultiplier;
            // The pulse rate value grows by 3 every frame, so its change depends on frame count,
            // not on elapsed time.
            hapticObject.PulseRateMicroSec += 3.0f;

            yield return null;
        }
        Break();
    }

    private void Break() {
        turnOffOnGrab.SetActive(false);
        piecesRoot.gameObject.SetActive(true);

        if (grabbable.IsCurrInHand)
            grabbable.CurrInteractableHand.TryRelease(true, true);

        grabbable.enabled = false;

        if (breakSoundClip != null)
            AudioManager.Instance.Play(breakSoundClip, breakSoundLocation, 1.0f, 1.0f);

        Transform transientScene = gameObject.GetTransientSceneRoot();
        for (int i = 0; i < pieces.Length; ++i) {
            // The outward direction is each piece's local offset from piecesRoot in world space,
            // so pieces farther out get a larger push; the force is applied at this object's
            // position.
            Vector3 outward = piecesRoot.TransformDirection(pieces[i].localPosition);
            pieces[i].parent = transientScene;

            Rigidbody rb = pieces[i].GetComponent<Rigidbody>();
            if (rb != null) {
                rb.AddForceAtPosition(outward * breakForce, transform.position);
            }
        }

        WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "ACTIVATED");

        if (destroyPiecesAfterBreak) {
            DestroyPieces();
            // The shrink coroutines run on this component, so the object must outlive them:
            // delayBeforeDestroy plus one second covers the wait and the half-second shrink.
            Destroy(gameObject, delayBeforeDestroy + 1.0f);
        }
        else {
            Destroy(gameObject);
        }
    }

    private void DestroyPieces() {
        for (int i = 0; i < pieces.Length; ++i) {
            StartCoroutine(DestroyPiece(pieces[i], delayBeforeDestroy));
        }
    }

    private IEnumerator DestroyPiece(Transform piece, float delay) {
        yield return new WaitForSeconds(delay);

        float t = 0.0f;
        Vector3 startScale = piece.localScale;

        // t rises by twice deltaTime, so a piece shrinks to zero over about half a second before
        // it is destroyed.
        while (t <= 1.0f) {
            piece.localScale = Vector3.Lerp(startScale, Vector3.zero, t);
            t += Time.deltaTime * 2.0f;
            yield return null;
        }

        Destroy(piece.gameObject);
    }
}
