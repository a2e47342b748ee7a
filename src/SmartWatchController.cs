/*
 * Drives a wrist-worn watch that rings, is answered by looking at it, and plays a sequence of
 * voice clips through an animated hologram. Call content arrives through SetCallData as a queued
 * CallState, and DoCallAsync promotes it to the active one. Each frame, Update advances the
 * gaze-driven answer progress, starts a ring once NotifyIncoming has flagged one, and opens a call
 * for any queued quick clips. JoinCall, DoCallAsync and LeaveCall form one cycle tracked by three
 * coroutine fields, and most entry points refuse to act while any of them is set. Hand events
 * attach, hide, unstrap and re-strap the watch, and PlayAnimation swaps between skinned and static
 * strap meshes.
 */
using LanlaLin;
using LanlaLin.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SmartWatchController : MonoBehaviour {
    private const string attachClip = "Attach";
    private const string detachClip = "Detach";
    private const string incomingCallText = "INCOMING CALL:";
    private const string outgoingCallText = "CALL:";

    [SerializeField]
    private float _apertureOpenSpeed = 0.65f;
    [SerializeField]
    private float _apertureCloseSpeed = 1.5f;
    [SerializeField]
    private Color _notificationGlowColor;
    [SerializeField]
    private AnimationCurve _notificationGlowCurve;
    [SerializeField]
    private AttachableItem _attachable;
    [SerializeField]
    private GrabbableItem _rootGrabbable;
    [SerializeField]
    private GameObject _buckleRoot;

    [SerializeField]
    private Animator animator;
    [SerializeField]
    private GameObject strapsSkinned;
    [SerializeField]
    private GameObject strapsStatic;

    [SerializeField]
    private GrabbableSlider _buckleSlider;
    [SerializeField]
    private Renderer[] emissivePulseWhileRinging;
    [SerializeField]
    private Renderer callProgressBar;

    /// <summary>
    /// Pending two-second switch back to the static straps, owned by PlayAnimation and
    /// WaitAndSetToStatic.
    /// </summary>
    private Coroutine waitingToSwitchToStaticRoutine;
    /// <summary>
    /// Starts false, matching the skinned straps and the enabled animator; SetStaticMode only acts
    /// when the requested mode differs from this.
    /// </summary>
    private bool isInStaticMode;

    /// <summary>
    /// Degrees between the camera's forward and the camera-to-watch line that CheckGaze accepts; at
    /// 2.5, a watch 0.5 m ahead may sit about 2 cm off the line of sight.
    /// </summary>
    [SerializeField]
    private float _gazeEyeAngleLimit = 2.5f;
    /// <summary>
    /// Degrees between the watch's up axis and the watch-to-camera line, so the face must point
    /// back at the head.
    /// </summary>
    [SerializeField]
    private float _gazeWatchAngleLimit = 10f;

    [SerializeField]
    private MeshRenderer[] _ringRenderers;
    [SerializeField]
    private Material _normalRingMaterial;
    [SerializeField]
    private Material _ghostRingMaterial;
    [SerializeField]
    private Renderer[] _partsToHideWhenGrabbing;
    [SerializeField]
    private GameObject[] partsToHideWhenGrabbingButNotRinging;

    [Header("Materializing and De-Matererializing")]
    [SerializeField]
    private Transform _hologramRoot;
    [SerializeField]
    private MeshRenderer _hologramRenderer;
    [SerializeField]
    private AnimationCurve _hologramGrowCurve;
    [SerializeField]
    private AnimationCurve _hologramShrinkCurve;
    [SerializeField]
    private AnimationCurve _hologramFaceSwapCurve;
    [SerializeField]
    private Texture2D[] _hologramFaces;
    [SerializeField]
    private AudioSourceHelper _hologramAudio;

    [Header("Notifications")]
    [SerializeField]
    private AudioSourceHelper _watchAudio;
    [SerializeField]
    private AudioClip _notificationRingClip;
    /// <summary>
    /// Length in seconds of one ring cycle in NotifyIncomingAsync; the glow curve is sampled over
    /// these seconds.
    /// </summary>
    [SerializeField]
    private float _notificationLoopInterval = 3f;
    [SerializeField]
    private float _notificationVibrationLength = 2f;
    /// <summary>
    /// Rings and vibrations count whole cycles; JoinCall sets both back to 3, and
    /// ResetIndefiniteRinging overrides them.
    /// </summary>
    [SerializeField]
    private int _maxNotificationRings = 3;
    [SerializeField]
    private int _maxNotificationVibrations = 3;

    [SerializeField]
    private AudioClip _hologramActivateClip;
    [SerializeField]
    private AudioClip _hologramDeactivateClip;

    [SerializeField]
    private AudioClip openStrapClip;
    [SerializeField]
    private AudioClip closeStrapClip;
    private Coroutine tryAutoAttachOnReleaseRoutine;

    [Header("Editor Mode")]
    [SerializeField]
    private bool _enableEditorHotkeys = true;

    // Main public events
    public event SmartWatchCallEventHandler JoinedCall;
    public event SmartWatchCallEventHandler LeftCall;

    private Handedness _handedness = Handedness.Unknown;
    private InteractionHandController _attachedHand;

    /// <summary>
    /// Answer gauge in [0,1]. It rises while CheckGaze holds and joins the call at exactly 1, and
    /// decays otherwise; LeaveCallAsync waits for it to return to 0.
    /// </summary>
    private float _answerProgress;
    private float _buckleOpenness;

    /// <summary>
    /// Call content queued by SetCallData. DoCallAsync moves it into _callState on the next join,
    /// so a queued state starts again from its first clip.
    /// </summary>
    private CallState _nextCallState;
    /// <summary>
    /// Active call content whose clip indices persist between calls, so each answer resumes where
    /// the last one stopped.
    /// </summary>
    private CallState _callState;
    /// <summary>
    /// Ring request that UpdateNotification consumes once no call is running, joining or leaving.
    /// </summary>
    private bool _shouldNotify;

    private Coroutine _notificationCoroutine;
    private Coroutine _joinCallCoroutine;
    private Coroutine _leaveCallCoroutine;
    private Coroutine _callCoroutine;
    private Coroutine _playCallClipCoroutine;
    private Coroutine _swapHologramFaceCoroutine;
    private Coroutine reStrapCoroutine;

    private Dictionary<string, Texture2D> _hologramFacesByName = new Dictionary<string, Texture2D>();

    private Vector3 _origHologramRendererScale;
    private Material _hologramMaterial;
    private Material _currentRingMaterial;
    private int _hologramExtraIntensityProp;
    private int _ringEmissionProp;
    private HapticInfoObject _notificationVibrationHaptic;

    /// <summary>
    /// Clips played back to back in a call of their own, in place of the call data; QueueQuickClip
    /// fills this list and DoCallAsync drains it.
    /// </summary>
    private List<AudioClip> _queuedQuickClips = new List<AudioClip>();

    private Transform _hmdCameraTransform;
    /// <summary>
    /// Set after every leave so that a fresh answer needs the user to look away first;
    /// UpdateAnswerProgress clears it once CheckGaze fails.
    /// </summary>
    private bool _needGazeReset;

    private bool _isPlayingQuickClip;

    /// <summary>
    /// Static, so the ring request carries over into any new instance; Start replays it and
    /// JoinCallAsync clears it.
    /// </summary>
    private static bool _shouldNotifyAfterRespawn;

    #region Timer
    /// <summary>
    /// Set when ClearCallData runs mid-call; LeaveCallAsync then moves the queued state into
    /// _callState at the end of the leave.
    /// </summary>
    private bool clearCalldataOnCallComplete;
    /// <summary>
    /// Last caller name shown on the ring text; it is kept across rings when no call data is
    /// present.
    /// </summary>
    private string caller;

    [SerializeField]
    private TextMeshPro callerText;
    [SerializeField]
    private Renderer eyeIndicator;
    [SerializeField]
    private TextMeshPro timerText;

    #endregion Timer

    #region Properties

    public AttachableItem Attachable {
        get { return _attachable; }
    }

    public GrabbableSlider BuckleSlider {
        get { return _buckleSlider; }
    }

    public bool IsInCall {
        // Only the body coroutine counts here. The join and leave phases are tracked separately,
        // so IsInCall is false while the hologram grows and as soon as a leave has begun.
        get { return _callCoroutine != null; }
    }

    public InteractionHandController AttachedHand {
        get { return _attachedHand; }
    }

    #endregion

    #region TempBlockRicksCalls
    private bool tempBlockCalls;
    private bool rickInSceneWithPlayer;

    public bool RickInSceneWithPlayer {
        get { return rickInSceneWithPlayer; }
        set { rickInSceneWithPlayer = value; }
    }
    #endregion TempBlockRicksCalls

    #region SpecialCaseAttachmentHandling
    /// <summary>
    /// Last wrist point the watch was attached to; OnEnable's reattach and TryToReAttachWhenDropped
    /// both use it.
    /// </summary>
    private AttachablePoint previouslyAttachedPoint;
    private Coroutine tryToReAttachOnDropRoutine;
    /// <summary>
    /// Recorded by OnDisable so that OnEnable can close a call whose coroutines were stopped.
    /// </summary>
    private bool disabledWhileInCall;
    #endregion SpecialCaseAttachmentHandling

    #region MonoBehaviour

    private void Awake() {
        //Create a dictionary of the hologram faces for easy reference.
        for (int i = 0; i < _hologramFaces.Length; i++) {
            Texture2D face = _hologramFaces[i];
            // Faces are keyed by the part of the texture name after its last underscore, the same
            // rule PlayCallClipAsync applies to clip names; a later face with the same suffix
            // replaces an earlier one.
            string name = face.name.Substring(face.name.LastIndexOf('_') + 1);
            _hologramFacesByName[name] = face;
        }

        //Cache other stuff for later.
        _origHologramRendererScale = _hologramRenderer.transform.localScale;
        // Renderer.material gives this renderer its own material instance, so intensity and
        // texture changes don't touch other users of the asset.
        _hologramMaterial = _hologramRenderer.material;
        _hologramExtraIntensityProp = Shader.PropertyToID("_ExtraIntensity");

        // The ring materials are copied so the glow and alpha edits stay on this watch; OnDestroy
        // destroys these copies.
        _normalRingMaterial = Instantiate(_normalRingMaterial);
        _ghostRingMaterial = Instantiate(_ghostRingMaterial);

        Color ghostRingColor = _ghostRingMaterial.color;
        // The ghost ring starts fully transparent and only fades in while the watch rings.
        ghostRingColor.a = 0f;

        _ghostRingMaterial.color = ghostRingColor;
        SetCurrentRingMaterial(_normalRingMaterial);

        _ringEmissionProp = Shader.PropertyToID("_EmissionColor");
        _notificationVibrationHaptic = new HapticInfoObject(600f, _notificationVibrationLength);

        // The watch starts grabbable with its buckle hidden; StrapAsync reverses both once the
        // watch is attached.
        _rootGrabbable.enabled = true;
        _buckleRoot.SetActive(false);
        _hologramAudio.SetUseEnablingOptimization(false); // don't disable on focus lost
    }

    void OnDestroy() {
        if (_normalRingMaterial != null) {
            Destroy(_normalRingMaterial);
        }

        if (_ghostRingMaterial != null) {
            Destroy(_ghostRingMaterial);
        }
    }

    private void OnEnable() {
        // Item impl
        _attachable.PickupableItem.OnReleasedWasNotSwappedBetweenHands += PickupableItem_OnReleasedWasNotSwappedBetweenHands;
        _attachable.OnAttach += OnAttachedToWrist;

        // Watch buckle impl.
        _buckleSlider.OnUpperLocked += OnUnbuckled;

        //Watch materializing and video phone call impl
        _hologramRoot.gameObject.SetActive(false);
        _hologramMaterial.mainTexture = null;

        _rootGrabbable.OnGrabbed += OnWatchGrabbed;

        // Every enable starts on the attach pose, and two seconds later switches to the static
        // straps.
        PlayAnimation(attachClip);

        _rootGrabbable.OnReleasedWasNotSwappedBetweenHands += OnWatchDropped;

        // Special case code for MoA
        if (previouslyAttachedPoint != null && _attachable.CurrentlyAttachedTo == previouslyAttachedPoint) {
            _attachable.Detach(false, false);
            StartCoroutine(ReAttachAfterOneFrame());

            if (disabledWhileInCall) {
                LeaveCall();
            }
        }
    }

    /// <summary>
    /// StopAllCoroutines does not null the call's coroutine field. IsInCall therefore still reads
    /// true after a disable mid-call, and OnEnable relies on that to run LeaveCall as cleanup. The
    /// join and leave fields are cleared, and a ring that is cut off rings again once enabled.
    /// </summary>
    private void OnDisable() {
        // special case for HangarFarBottom MoA sequence
        if (_callCoroutine != null) {
            Debug.LogWarning("DISABLED WATCH WHILE IN A CALL");
            disabledWhileInCall = true;
        } else {
            disabledWhileInCall = false;
        }

        if (_notificationCoroutine != null) {
            _notificationCoroutine = null;
            _shouldNotify = true;
        }
        StopAllCoroutines();
        _joinCallCoroutine = null;
        _leaveCallCoroutine = null;

        // Item impl.
        _attachable.OnAttach -= OnAttachedToWrist;
        _attachable.PickupableItem.OnReleasedWasNotSwappedBetweenHands -= PickupableItem_OnReleasedWasNotSwappedBetweenHands;

        // Watch buckle impl.
        _buckleSlider.OnUpperLocked -= OnUnbuckled;

        //Watch materializing and video phone call impl.
        _hologramRoot.gameObject.SetActive(false);
        _rootGrabbable.OnGrabbed -= OnWatchGrabbed;

        _rootGrabbable.OnReleasedWasNotSwappedBetweenHands -= OnWatchDropped;

        // Hand subscriptions come from OnAttachedToWrist and are dropped here while the hand
        // reference is kept, so the reattach in OnEnable can add them again.
        if (_attachedHand != null) {
            _attachedHand.OnGrabSuccess -= OnHandGrabbed;
            _attachedHand.OnReleasedGrabbable -= OnHandReleased;

            _attachedHand.HandController.OnHandednessChange -= OnHandednessChange;
        }
    }

    private void Start() {
        // CheckGaze measures its angles against this camera, and Unity runs Update only after
        // Start has run.
        _hmdCameraTransform = LanlaLinStorage.Instance.MasterHMDAndInputController.CameraTransform;

        // A ring requested before this instance existed, as the static flag records, starts again
        // here.
        if (_shouldNotifyAfterRespawn) {
            NotifyIncoming();
        }
    }

    /// <summary>
    /// Every ring renderer shares one material, so swapping it here switches all of them between
    /// the normal and ghost looks at once; NotifyIncomingAsync writes its glow into whichever
    /// material is current.
    /// </summary>
    private void SetCurrentRingMaterial(Material material) {
        _currentRingMaterial = material;
        for (int i = 0; i < _ringRenderers.Length; i++) {
            _ringRenderers[i].sharedMaterial = material;
        }
    }

    /// <summary>
    /// Straps the watch after attaching: grabbing the watch body is disabled, and the buckle
    /// appears only if that hand isn't holding something.
    /// </summary>
    private IEnumerator StrapAsync() {
        _rootGrabbable.enabled = false;
        PlayAnimation(attachClip);

        if (_attachedHand != null && !_attachedHand.IsGrabbableCurrInHand) {
            _buckleRoot.SetActive(true);
        }

        yield break;
    }

    /// <summary>
    /// Runs when the buckle slider locks at its upper end. It leaves any call and waits for
    /// IsInCall to clear, which LeaveCallAsync does on its first step, before resetting the slider.
    /// </summary>
    private IEnumerator UnstrapAsync() {
        if (IsInCall) {
            LeaveCall();
        }
        while (IsInCall) {
            yield return null;
        }

        // Returning the slider to its lower lock prepares the buckle for the next strapping.
        _buckleSlider.UnlockUpper();
        _buckleSlider.LockLower();

        _buckleRoot.SetActive(false);

        // A hand still holding the buckle is made to let go before the buckle disappears.
        if (_buckleSlider.Grabbable.IsCurrInHand) {
            _buckleSlider.Grabbable.CurrInteractableHand.TryRelease();
        }
        // The detach pose has no automatic switch to static straps, so the skinned straps stay
        // animated.
        PlayAnimation(detachClip, false);

        AudioManager.Instance.Play(openStrapClip, _buckleRoot.transform, 1f, 1f);

        // The body becomes grabbable, and ReStrap closes the strap again after 5 s unless a grab
        // or a new attach stops it first.
        _rootGrabbable.enabled = true;

        reStrapCoroutine = StartCoroutine(ReStrap());
    }

    /// <summary>
    /// Leaves the body ungrabbable again and shows the buckle, like StrapAsync but without its
    /// held-item check.
    /// </summary>
    private IEnumerator ReStrap() {
        yield return new WaitForSeconds(5.0f);
        _rootGrabbable.enabled = false;
        PlayAnimation(attachClip);
        AudioManager.Instance.Play(closeStrapClip, _buckleRoot.transform, 1f, 1f);
        _buckleRoot.SetActive(true);
        yield break;
    }

    /// <summary>
    /// Answer progress runs first, so a call joined this frame already blocks the ring and
    /// quick-clip checks that follow.
    /// </summary>
    private void Update() {
        UpdateAnswerProgress();
        UpdateNotification();
        UpdateQuickClips();
    }

    private void UpdateAnswerProgress() {
        // Nothing moves while a call body runs, so the gauge holds at 1 for the whole call.
        if (_callCoroutine == null) {
            bool progressShouldGo = false;

            if (!_needGazeReset) {
                // The gauge only rises when no join or leave is running and it hasn't yet reached
                // 1.
                if (_joinCallCoroutine == null && _leaveCallCoroutine == null && _answerProgress < 1f) {
                    if (CheckGaze()) {
                        progressShouldGo = true;
                    }
                }
            } else {
                if (!CheckGaze()) {
                    _needGazeReset = false;
                }
            }

            if (progressShouldGo) {
                // At the default speed of 0.65, about 1.5 s of steady gaze takes the gauge from 0
                // to 1; Mathf.Min makes the exact equality below reachable.
                _answerProgress = Mathf.Min(1f, _answerProgress + Time.deltaTime * _apertureOpenSpeed);
                if (_answerProgress == 1f) {
                    JoinCall();
                }
            } else {
                // During a leave the gauge decays, taking about 0.67 s from full at 1.5 per
                // second, and LeaveCallAsync waits for it to reach 0; during a join it holds.
                if (_joinCallCoroutine == null && _answerProgress > 0f) {
                    _answerProgress = Mathf.Max(0f, _answerProgress - Time.deltaTime * _apertureCloseSpeed);
                }
            }
        }
    }

    /// <summary>
    /// The watch is answerable only when it is attached, calls aren't blocked and call data is
    /// present, and not while the wrist hand holds something unless the watch is ringing.
    /// </summary>
    private bool CheckGaze() {
        if (_attachedHand == null) {
            return false;
        }

        if (tempBlockCalls) {
            return false;
        }

        if (_callState == null && _nextCallState == null) {
            return false;
        }

        if (_attachedHand.IsGrabbableCurrInHand && _notificationCoroutine == null) {
            return false;
        }

        // delta points from the camera to the watch. watchInView tests the watch face against the
        // reverse line, headInView tests the camera's aim against delta, and both must hold.
        Vector3 delta = transform.position - _hmdCameraTransform.position;
        bool watchInView = Vector3.Angle(-delta, this.transform.up) <= _gazeWatchAngleLimit;
        bool headInView = Vector3.Angle(delta, _hmdCameraTransform.forward) <= _gazeEyeAngleLimit;

        return watchInView && headInView;
    }

    /// <summary>
    /// Maps the slider onto _buckleOpenness: 1 at its upper lock, 0 at its lower lock, and its
    /// normalized position in between.
    /// </summary>
    private void UpdateBuckle() {
        if (_buckleSlider.IsUpperLocked) {
            if (_buckleOpenness != 1f) {
                _buckleOpenness = 1f;
            }
        } else if (_buckleSlider.IsLowerLocked) {
            if (_buckleOpenness != 0f) {
                _buckleOpenness = 0f;
            }
        } else {
            _buckleOpenness = _buckleSlider.NormalizedAxisValue;
        }
    }

    private void UpdateNotification() {
        // A ring waits until no call runs, joins or leaves; StopNotification first ends any ring
        // already running, so only one ring loop exists.
        if (_shouldNotify && !IsInCall && _joinCallCoroutine == null && _leaveCallCoroutine == null) {
            StopNotification();
            _notificationCoroutine = StartCoroutine(NotifyIncomingAsync());
        }
    }

    private void UpdateQuickClips() {
        // Queued quick clips open their own call, but only on an attached, idle watch.
        if (_callCoroutine == null && _joinCallCoroutine == null && _leaveCallCoroutine == null && _attachedHand != null) {
            if (_queuedQuickClips.Count > 0) {
                JoinCall();
            }
        }
    }
    #endregion

    #region Main Impl

    /// <summary>
    /// Replaces any queued call with a fresh state at index 0. The randomized clips are copied into
    /// a new list, so later adds and removes don't change the list held by callData.
    /// </summary>
    public void SetCallData(SmartWatchCallData callData) {
        _nextCallState = new CallState {
            Data = callData,
            SkippableRandomizedClips = new List<AudioClip>(callData.SkippableRandomizedClips)
        };
    }

    /// <summary>
    /// Only flags the ring; UpdateNotification starts it when the watch is idle.
    /// </summary>
    public void NotifyIncoming() {
        _shouldNotify = true;
        _shouldNotifyAfterRespawn = true;
    }

    /// <summary>
    /// Watch will respect the max notification rings and vibrations over this coroutine.
    /// </summary>
    private IEnumerator NotifyIncomingAsync() {
        // The request is consumed at once so UpdateNotification doesn't restart this loop every
        // frame.
        _shouldNotify = false;
        int numRings = 0;
        int numVibrations = 0;
        // Caller name is the part of the first important clip's name after its last underscore;
        // "Greeting_Pilot" gives "Pilot". With no underscore, LastIndexOf returns -1 and the whole
        // name is used. It comes from the call that answering would play: the queued one, else the
        // live one. With neither (a ring pending for a new watch), the last caller's name stays.
        CallState ringingCall = _nextCallState ?? _callState;
        if (ringingCall != null) {
            caller = ringingCall.Data.ImportantClips[0].name.Substring(ringingCall.Data.ImportantClips[0].name.LastIndexOf('_') + 1);
        }
        // Ring display: the caller text and eye indicator turn on and the timer is hidden;
        // JoinCallAsync and StopNotification undo this.
        callerText.text = incomingCallText + "\n" + caller;
        callerText.renderer.enabled = true;
        eyeIndicator.enabled = true;
        timerText.renderer.enabled = false;

        // The loop never ends on its own; StopNotification or a disable stops it. With 3 rings and
        // a 3 s interval, rings fire at 0, 3 and 6 s, and after that only the glow repeats.
        while (true) {
            // First, let's handle the ringing part.
            if (numRings < _maxNotificationRings) {
                numRings++;
                _watchAudio.Play(_notificationRingClip);
            }

            // Then, let's fire that vibration haptic!
            if (numVibrations < _maxNotificationVibrations) {
                numVibrations++;
                if (_attachedHand != null) {
                    _attachedHand.HapticsController.AddNewHaptic(_notificationVibrationHaptic);
                    // Restart rewinds the shared haptic object so each vibration plays its full
                    // length.
                    _notificationVibrationHaptic.Restart();
                }
            }

            //The rest of this loop takes a while, and we need the above code to fire regardless, so after we're done, return and wait for it to be true again
            //Play the ring glow animation.
            float cycleTime = 0f;
            Color ghostRingColor = Color.clear;
            // Each cycle lasts one interval, and the glow curve is sampled on the seconds since
            // the cycle began.
            while (cycleTime < _notificationLoopInterval) {
                yield return null;

                cycleTime += Time.deltaTime;
                float glowPercentage = _notificationGlowCurve.Evaluate(cycleTime);

                //Set the emission color on the rings
                _currentRingMaterial.SetColor(_ringEmissionProp, _notificationGlowColor * glowPercentage);

                //Also set the alpha on the ghost ring material
                ghostRingColor = _ghostRingMaterial.color;
                // The ghost ring, used while the watch is hidden, fades in to at most a quarter of
                // the curve value.
                ghostRingColor.a = glowPercentage * 0.25f;
                _ghostRingMaterial.color = ghostRingColor;

                //If there's extra parts that need to glow while ringing, do that too!
                for (int i = 0; i < emissivePulseWhileRinging.Length; i++) {
                    // Reading .material gives each of these renderers its own instance to tint.
                    emissivePulseWhileRinging[i].material.SetColor(_ringEmissionProp, Color.white * glowPercentage);
                }
            }

            // Each cycle ends dark and transparent, and any vibration still on the hand is removed
            // before the next cycle may add one.
            _currentRingMaterial.SetColor(_ringEmissionProp, Color.black);

            //Also set the alpha on the ghost ring material
            ghostRingColor = _ghostRingMaterial.color;
            ghostRingColor.a = 0f;
            _ghostRingMaterial.color = ghostRingColor;

            //And remove any haptics
            if (_attachedHand != null && _attachedHand.HapticsController.ContainHaptic(_notificationVibrationHaptic)) {
                _attachedHand.HapticsController.RemoveHaptic(_notificationVibrationHaptic);
            }
        }
    }

    /// <summary>
    /// Does nothing unless a ring loop is running. It doesn't clear _shouldNotify, so a pending
    /// request can start another ring on the next frame.
    /// </summary>
    public void StopNotification() {
        if (_notificationCoroutine != null) {
            if (_attachedHand != null && _notificationVibrationHaptic != null) {
                if (_attachedHand.HapticsController.ContainHaptic(_notificationVibrationHaptic)) {
                    _attachedHand.HapticsController.RemoveHaptic(_notificationVibrationHaptic);
                }
            }

            _watchAudio.Stop();

            _currentRingMaterial.SetColor(_ringEmissionProp, Color.black);

            Color ghostRingColor = _ghostRingMaterial.color;
            ghostRingColor.a = 0f;
            _ghostRingMaterial.color = ghostRingColor;

            eyeIndicator.enabled = false;
            callerText.renderer.enabled = false;

            StopCoroutine(_notificationCoroutine);
            _notificationCoroutine = null;
        }
    }

    /// <summary>
    /// Admission rules, in order: while rickInSceneWithPlayer or tempBlockCalls is set, only
    /// important clips pass; the watch must be on a hand; a regular call or a ring rejects the
    /// clip; during quick-clip playback only important clips are added, and DoCallAsync's running
    /// loop picks them up.
    /// </summary>
    public void QueueQuickClip(AudioClip clip, bool isImportant = true) {
        if (rickInSceneWithPlayer || tempBlockCalls) {
            if (!isImportant) {
                return;
            }
        }

        if (_attachedHand == null) {
            return;
        }

        if (IsInCall && !_isPlayingQuickClip) {
            return;
        }

        if (_notificationCoroutine != null) {
            return;
        }

        if (!isImportant) {
            if (_isPlayingQuickClip) {
                return;
            }
        }

        _queuedQuickClips.Add(clip);
    }

    /// <summary>
    /// Changes the active call's pool if there is one, otherwise the queued call's; with neither,
    /// the clip is dropped.
    /// </summary>
    public void AddRandomizedCallClip(AudioClip clip) {
        if (_callState != null) {
            _callState.SkippableRandomizedClips.Add(clip);
        } else if (_nextCallState != null) {
            _nextCallState.SkippableRandomizedClips.Add(clip);
        }
    }

    public void RemoveRandomizedCallClip(AudioClip clip) {
        if (_callState != null) {
            _callState.SkippableRandomizedClips.Remove(clip);
        } else if (_nextCallState != null) {
            _nextCallState.SkippableRandomizedClips.Remove(clip);
        }
    }

    /// <summary>
    /// The queued call is dropped at once. A running call is left, and its state is cleared by
    /// LeaveCallAsync once the leave finishes; otherwise the state is cleared here.
    /// </summary>
    public void ClearCallData() {
        _nextCallState = null;
        if (IsInCall) {
            LeaveCall();
            clearCalldataOnCallComplete = true;
        } else {
            _callState = null;
        }

        StopNotification();
    }

    /// <summary>
    /// Refuses while a call runs, joins or leaves and returns null in that case; otherwise it
    /// returns the join routine so callers can yield on it. It also resets the ring limits to 3,
    /// undoing ResetIndefiniteRinging.
    /// </summary>
    public Coroutine JoinCall() {
        if (!IsInCall && _joinCallCoroutine == null && _leaveCallCoroutine == null) {
            _maxNotificationRings = _maxNotificationVibrations = 3;
            _joinCallCoroutine = StartCoroutine(JoinCallAsync());
            return _joinCallCoroutine;
        } else {
            Debug.LogError("Cannot join call while in, entering, or leaving a call.");
        }

        return null;
    }

    /// <summary>
    /// Ends the ring and both ring flags and blocks the buckle. It then grows the hologram over
    /// about 0.25 s (4 per second) while the progress bar offset runs from 0.5 to 0.
    /// </summary>
    private IEnumerator JoinCallAsync() {
        StopNotification();
        _shouldNotify = false;
        _shouldNotifyAfterRespawn = false;

        _buckleSlider.Grabbable.enabled = false;
        _hologramRoot.gameObject.SetActive(true);

        _watchAudio.Play(_hologramActivateClip);
        float progress = 0f;
        _hologramRoot.localScale = Vector3.zero;

        while (progress < 1f) {
            yield return null;

            progress = Mathf.Min(1f, progress + Time.deltaTime * 4f);
            float easedSize = _hologramGrowCurve.Evaluate(progress);
            _hologramRoot.localScale = new Vector3(easedSize, 1f, easedSize);
            callProgressBar.material.mainTextureOffset = new Vector2(0, 0.5f - (progress * 0.5f));
        }

        // Clearing the join field just before DoCallAsync starts lets IsInCall take over as the
        // busy flag without a gap.
        _joinCallCoroutine = null;

        //Since the animation's complete, turn the materials to full force now
        for (int i = 0; i < emissivePulseWhileRinging.Length; i++) {
            emissivePulseWhileRinging[i].material.SetColor(_ringEmissionProp, Color.white);
        }

        _callCoroutine = StartCoroutine(DoCallAsync());

        if (!_isPlayingQuickClip && JoinedCall != null) {
            JoinedCall(this);
        }

        SetVisibleOnRingNotifyParts(true);

        callerText.renderer.enabled = false;
        eyeIndicator.enabled = false;
        timerText.renderer.enabled = true;
        yield break;
    }

    /// <summary>
    /// Decides what one call plays. Quick clips take precedence and end the call; otherwise the
    /// active or queued call state is used. All important clips play in a single call, each later
    /// call plays one ordered clip, and once those run out without repeating, each call plays one
    /// randomized clip.
    /// </summary>
    private IEnumerator DoCallAsync() {
        yield return null;

        if (_queuedQuickClips.Count > 0) {
            _isPlayingQuickClip = true;
            while (_queuedQuickClips.Count > 0) {
                AudioClip quickClip = _queuedQuickClips[0];
                _queuedQuickClips.RemoveAt(0);
                yield return PlayCallClip(quickClip);
            }

            LeaveCall();
            yield break;
        }

        // With no call data at all, the call closes immediately.
        if (_callState == null && _nextCallState == null) {
            LeaveCall();
            yield break;
        }

        if (_nextCallState != null) {
            _callState = _nextCallState;
            _nextCallState = null;
        }

        WorldEventsManager.Instance.EventOccurredNoItem("JOINED_CALL");

        AudioClip[] importantClips = _callState.Data.ImportantClips;
        AudioClip[] skippableOrderedClips = _callState.Data.SkippableOrderedClips;

        // First, play through the important clips.
        while (_callState.ImportantClipIndex < importantClips.Length) {
            yield return PlayCallClip(importantClips[_callState.ImportantClipIndex]);
            _callState.ImportantClipIndex++;
            // The call ends right after the last important clip, so the ordered clips start on the
            // next answer.
            if (_callState.ImportantClipIndex == importantClips.Length) {
                LeaveCall();
                yield break;
            }
        }

        // The buckle only becomes grabbable once the important clips are done.
        _buckleSlider.Grabbable.enabled = true;

        // Second, play through the skippable ordered clips.
        while (_callState.SkippableOrderedClipIndex < skippableOrderedClips.Length) {
            yield return PlayCallClip(skippableOrderedClips[_callState.SkippableOrderedClipIndex]);
            _callState.SkippableOrderedClipIndex++;

            // Only one ordered clip plays per call. The index reset below still runs in this step
            // before yield break, so a repeating list wraps to 0 after its last clip.
            LeaveCall();
            if (_callState.Data.RepeatSkippableOrderedClipsOnComplete) {
                if (_callState.SkippableOrderedClipIndex == _callState.Data.SkippableOrderedClips.Length) {
                    _callState.SkippableOrderedClipIndex = 0;
                }
            }
            yield break;
        }

        // Third, pick a random skippable clip (if there are any), and play it.
        if (_callState.SkippableRandomizedClips.Count > 0) {
            int randomClipIndex = 0;
            if (_callState.SkippableRandomizedClips.Count > 1) {
                // The int overload of Range excludes its upper bound, so the last list entry is
                // never picked. The clip just played is moved to the end, which keeps it from
                // playing twice in a row; with clips A, B and C the pick is A or B, and picking A
                // leaves B, C, A.
                randomClipIndex = UnityEngine.Random.Range(0, _callState.SkippableRandomizedClips.Count - 1);
            }
            AudioClip randomizedClip = _callState.SkippableRandomizedClips[randomClipIndex];
            _callState.SkippableRandomizedClips.Remove(randomizedClip);
            _callState.SkippableRandomizedClips.Add(randomizedClip);

            yield return PlayCallClip(randomizedClip);
        }

        yield return null;
        LeaveCall();
        yield break;
    }

    /// <summary>
    /// Only one clip routine runs at a time; a new clip stops the previous one first.
    /// </summary>
    private Coroutine PlayCallClip(AudioClip clip) {
        if (_playCallClipCoroutine != null) {
            StopCoroutine(_playCallClipCoroutine);
        }

        _playCallClipCoroutine = StartCoroutine(PlayCallClipAsync(clip));
        return _playCallClipCoroutine;
    }

    private IEnumerator PlayCallClipAsync(AudioClip clip) {

        // Hologram face handling
        string faceName = clip.name.Substring(clip.name.LastIndexOf('_') + 1);
        // The face is chosen by the clip name's suffix after its last underscore; a suffix with no
        // matching face makes the dictionary lookup throw KeyNotFoundException.
        Texture2D face = _hologramFacesByName[faceName];
        if (_swapHologramFaceCoroutine != null) {
            StopCoroutine(_swapHologramFaceCoroutine);
        }
        _swapHologramFaceCoroutine = StartCoroutine(SwapHologramFaceAsync(face));

        // Play the clip using the hologram audio source.
        _hologramAudio.Play(clip);

        // While the clip is playing, drive the hologram intensity
        // based on the volume of the clip.
        float[] spectrum = new float[64];
        float extraIntensity = 0f;
        // Waits while the clip is playing or paused.
        while (_hologramAudio.IsPlaying || _hologramAudio.Paused) {
            yield return null;
            // Only the lowest of the 64 spectrum bins drives the glow. Lerp clamps to [0,1], so a
            // bin value of 0.004 gives 0.4, and anything at or above 0.01 gives full intensity.
            _hologramAudio.UnityAudioSource.GetSpectrumData(spectrum, 0, FFTWindow.Rectangular);
            extraIntensity = Mathf.Lerp(0, 1, spectrum[0] * 100f);
            _hologramMaterial.SetFloat(_hologramExtraIntensityProp, extraIntensity);
        }
        _hologramMaterial.SetFloat(_hologramExtraIntensityProp, 0);

        _playCallClipCoroutine = null;
        yield break;
    }

    /// <summary>
    /// Squashes and restores the face vertically over about 0.13 s (7.5 per second), swapping the
    /// texture as progress crosses 0.5, midway through the curve.
    /// </summary>
    private IEnumerator SwapHologramFaceAsync(Texture2D face) {
        float progress = 0f;
        while (progress < 1f) {
            yield return null;
            float newProgress = progress + (Time.deltaTime * 7.5f);

            if (progress < 0.5f && newProgress >= 0.5f) {
                _hologramMaterial.mainTexture = face;
            }

            progress = newProgress;

            _hologramRenderer.transform.localScale = new Vector3(
                _origHologramRendererScale.x,
                _origHologramRendererScale.y * _hologramFaceSwapCurve.Evaluate(progress),
                _origHologramRendererScale.z);
        }

        _swapHologramFaceCoroutine = null;

        yield break;
    }

    /// <summary>
    /// Returns the leave routine, or null with an error when no call body is running. A second call
    /// in the same frame fails because LeaveCallAsync clears the call field on its first step.
    /// </summary>
    public Coroutine LeaveCall() {
        if (IsInCall) {
            _leaveCallCoroutine = StartCoroutine(LeaveCallAsync());
            return _leaveCallCoroutine;
        } else {
            Debug.LogError("Cannot leave call if not in a call.");
        }
        return null;
    }

    private IEnumerator LeaveCallAsync() {
        // Stopping the clip, face and call routines first ends the call body, even when LeaveCall
        // was reached from inside it.
        if (_playCallClipCoroutine != null) {
            StopCoroutine(_playCallClipCoroutine);
            _playCallClipCoroutine = null;
        }
        if (_swapHologramFaceCoroutine != null) {
            StopCoroutine(_swapHologramFaceCoroutine);
            _swapHologramFaceCoroutine = null;
        }

        if (_callCoroutine != null) {
            StopCoroutine(_callCoroutine);
            _callCoroutine = null;
            // Quick-clip calls end without the LEFT_CALL world event or the LeftCall handlers.
            if (!_isPlayingQuickClip) {
                WorldEventsManager.Instance.EventOccurredNoItem("LEFT_CALL");
                if (LeftCall != null) {
                    LeftCall(this);
                }
            }
        }

        _isPlayingQuickClip = false;

        _buckleSlider.Grabbable.enabled = false;

        _watchAudio.Play(_hologramDeactivateClip);
        float progress = 0f;
        // The shrink takes about 0.14 s (7 per second) and moves the progress bar offset back from
        // 0 to 0.5.
        _hologramRoot.localScale = Vector3.one;

        while (progress < 1f) {
            yield return null;
            progress = Mathf.Min(1f, progress + Time.deltaTime * 7f);
            float easedSize = _hologramShrinkCurve.Evaluate(progress);
            _hologramRoot.localScale = new Vector3(easedSize, 1f, easedSize);
            callProgressBar.material.mainTextureOffset = new Vector2(0, progress * 0.5f);
        }

        _hologramMaterial.mainTexture = null;

        _hologramRoot.gameObject.SetActive(false);

        //Since the animation's complete, turn the materials to no effect now
        for (int i = 0; i < emissivePulseWhileRinging.Length; i++) {
            emissivePulseWhileRinging[i].material.SetColor(_ringEmissionProp, Color.black);
        }

        // The leave is held open until the gaze gauge decays to 0, which keeps JoinCall and
        // UpdateNotification blocked in the meantime.
        while (_answerProgress > 0f) {
            yield return null;
        }

        if (_attachable.CurrentlyAttachedTo != null) {
            _buckleSlider.Grabbable.enabled = true;
        }

        // The next answer can't build until the user looks away.
        _needGazeReset = true;
        _leaveCallCoroutine = null;

        // A deferred ClearCallData takes effect here: the queued state, null unless SetCallData
        // ran during the leave, becomes the active one.
        if (clearCalldataOnCallComplete) {
            _callState = _nextCallState;
            clearCalldataOnCallComplete = false;
        }

        //if grabbed turn off the rings
        if (_attachedHand != null && _attachedHand.IsGrabbableCurrInHand) {
            SetVisibleOnRingNotifyParts(false);
        }

        callerText.renderer.enabled = false;
        eyeIndicator.enabled = false;
        timerText.renderer.enabled = true;

        yield break;
    }

    /// <summary>
    /// Hide or show the watch.
    /// </summary>
    private void SetVisible(bool visible) {
        for (int i = 0; i < _partsToHideWhenGrabbing.Length; i++) {
            _partsToHideWhenGrabbing[i].enabled = visible;
        }

        SetVisibleOnRingNotifyParts(visible);

        // The buckle is grabbable only while the watch is shown and not in a call; hiding the
        // watch blocks it.
        if (visible) {
            if (!IsInCall) {
                _buckleSlider.Grabbable.enabled = true;
            }
        } else {
            _buckleSlider.Grabbable.enabled = false;
        }

        // A hidden watch switches its rings to the ghost material, whose alpha the ring loop
        // animates.
        SetCurrentRingMaterial(visible ? _normalRingMaterial : _ghostRingMaterial);
    }

    private void SetVisibleOnRingNotifyParts(bool visible) {
        for (int i = 0; i < partsToHideWhenGrabbingButNotRinging.Length; i++) {
            // A hide request is turned into a show while a ring or call is running, so these parts
            // stay up whenever the watch is active.
            if (!visible) {
                if (_notificationCoroutine != null || _callCoroutine != null) {
                    visible = true;
                }
            }

            partsToHideWhenGrabbingButNotRinging[i].SetActive(visible);
        }
    }

    #region AttachablesImpl

    /// <summary>
    /// After a release that wasn't a hand swap, an auto-attach is scheduled, replacing any pending
    /// one.
    /// </summary>
    private void PickupableItem_OnReleasedWasNotSwappedBetweenHands(GrabbableItem obj) {
        //restrap is called OnAttach.
        if (tryAutoAttachOnReleaseRoutine != null) {
            StopCoroutine(tryAutoAttachOnReleaseRoutine);
        }
        tryAutoAttachOnReleaseRoutine = StartCoroutine(TryAutoAttachOnRelease());
    }
    /// <summary>
    /// Half a second after release, a watch that is still loose attaches to the point on the first
    /// hand whose Handedness is Left; if no hand is left-handed, nothing happens.
    /// </summary>
    private IEnumerator TryAutoAttachOnRelease() {
        yield return new WaitForSeconds(0.5f);
        if (Attachable.CurrentlyAttachedTo == null) {
            for (int i = 0; i < LanlaLinStorage.Instance.MasterHMDAndInputController.Hands.Count; i++) {
                if (LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[i].Handedness == Handedness.Left) {
                    AttachablePoint point = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[i].GetComponent<SmartWatchAttachPointPointer>().AttachPoint;
                    ReattachWatch(point);
                    break;
                }
            }

        }
    }

    /// <summary>
    /// Records the point for later reattaches, finds the hand controller above it, cancels any
    /// pending re-strap and drop reattach, and hides the watch at once if that hand already holds
    /// something.
    /// </summary>
    private void OnAttachedToWrist(AttachableItem item, AttachablePoint point) {
        previouslyAttachedPoint = point;
        _attachedHand = point.GetComponentInParent<InteractionHandController>();

        if (reStrapCoroutine != null) {
            StopCoroutine(reStrapCoroutine);
        }

        if (tryToReAttachOnDropRoutine != null) {
            StopCoroutine(tryToReAttachOnDropRoutine);
        }

        if (_attachedHand != null) {
            _handedness = _attachedHand.HandController.Handedness;

            if (_attachedHand.IsGrabbableCurrInHand) {
                SetVisible(false);
            }

            // These subscriptions are undone in OnWatchGrabbed and in OnDisable.
            _attachedHand.OnGrabSuccess += OnHandGrabbed;
            _attachedHand.OnReleasedGrabbable += OnHandReleased;

            _attachedHand.HandController.OnHandednessChange += OnHandednessChange;
        } else {
            Debug.LogError("attached hand is null");
        }

        StartCoroutine(StrapAsync());
    }

    private void OnHandGrabbed(InteractionHandController hand, GrabbableItem item) {
        SetVisible(false);
    }

    private void OnHandReleased(InteractionHandController hand, GrabbableItem item) {
        SetVisible(true);
    }

    private void OnHandednessChange(Handedness newHandedness) {
        // Unstraps the watch when the wearing hand's handedness changes. If the other hand isn't
        // yet the old handedness, the unstrap waits for the other hand to change; if it already
        // is, the hands have swapped and the unbuckle runs at once, provided both hands are
        // active. Changing back to the stored handedness cancels the wait.
        if (newHandedness != _handedness) {
            if (_attachedHand.OtherHandInteractionHandController.HandController.Handedness != _handedness) {
                _attachedHand.OtherHandInteractionHandController.HandController.OnHandednessChange += OnOtherHandednessChange;
            } else {
                // special case for HangarFarBottom MoA sequence
                if (_attachedHand.gameObject.activeInHierarchy && _attachedHand.OtherHandInteractionHandController.gameObject.activeInHierarchy) {
                    OnUnbuckled(_buckleSlider, false);
                }
            }
        } else {
            _attachedHand.OtherHandInteractionHandController.HandController.OnHandednessChange -= OnOtherHandednessChange;
        }
    }

    /// <summary>
    /// Fires only once, because it unsubscribes itself before unbuckling.
    /// </summary>
    private void OnOtherHandednessChange(Handedness newHandedness) {
        _attachedHand.OtherHandInteractionHandController.HandController.OnHandednessChange -= OnOtherHandednessChange;
        OnUnbuckled(_buckleSlider, false);
    }

    #endregion

    #endregion

    #region WatchUnbuckle

    /// <summary>
    /// Lock events flagged as initial are ignored; any other upper lock starts UnstrapAsync.
    /// </summary>
    private void OnUnbuckled(GrabbableSlider slider, bool isInitial) {
        if (isInitial) {
            return;
        }
        StartCoroutine(UnstrapAsync());
    }

    #endregion

    #region WatchDrop

    /// <summary>
    /// Taking the watch off the wrist cancels any re-strap and drop reattach, drops the wrist
    /// hand's events and shows the watch. It also clears _attachedHand, which stops gaze answering,
    /// quick-clip queuing and ring vibrations.
    /// </summary>
    private void OnWatchGrabbed(GrabbableItem obj) {
        if (reStrapCoroutine != null) {
            StopCoroutine(reStrapCoroutine);
        }

        if (tryToReAttachOnDropRoutine != null) {
            StopCoroutine(tryToReAttachOnDropRoutine);
        }

        if (_attachedHand != null) {
            _attachedHand.OnGrabSuccess -= OnHandGrabbed;
            _attachedHand.OnReleasedGrabbable -= OnHandReleased;
            _attachedHand.HandController.OnHandednessChange -= OnHandednessChange;
            SetVisible(true);
        }

        // The old hand is kept in a local so its vibration can still be removed after the field is
        // cleared.
        InteractionHandController placeholderHand = _attachedHand;
        _attachedHand = null;

        //Remove the haptic on the original hand if there is one
        if (placeholderHand != null) {
            if (placeholderHand.HapticsController.ContainHaptic(_notificationVibrationHaptic)) {
                placeholderHand.HapticsController.RemoveHaptic(_notificationVibrationHaptic);
            }
        }

        // Played without auto-finish, so the straps stay skinned while the watch is held.
        PlayAnimation(detachClip, false);
    }

    /// <summary>
    /// While set, this blocks gaze answering and non-important quick clips.
    /// </summary>
    public void TemporarilyBlockCalls(bool state) {
        tempBlockCalls = state;
    }

    /// <summary>
    /// Three seconds after a drop, reattaches the watch to the last wrist point, falling back to
    /// the attach point of the first entry in Hands.
    /// </summary>
    private IEnumerator TryToReAttachWhenDropped() {
        yield return new WaitForSeconds(3f);

        if (previouslyAttachedPoint == null) {
            Debug.LogWarning("Cannot reattach watch if what has never been on wrist. Attaching to Left Hand");
            previouslyAttachedPoint = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].GetComponent<SmartWatchAttachPointPointer>().AttachPoint;
        }

        ReattachWatch(previouslyAttachedPoint);
    }

    private IEnumerator ReAttachAfterOneFrame() {
        yield return null;

        ReattachWatch(previouslyAttachedPoint);
    }

    /// <summary>
    /// A null point does nothing. Otherwise the watch leaves any hand holding it, has its stasis
    /// ended and gravity restored, and then attaches to the point.
    /// </summary>
    public void ReattachWatch(AttachablePoint point) {
        if (point != null) {
            if (_attachable.PickupableItem.IsCurrInHand) {
                _attachable.PickupableItem.CurrInteractableHand.TryRelease(false, true);
            }

            StasisFieldItem stasisField = gameObject.GetComponent<StasisFieldItem>();

            if (stasisField != null) {
                stasisField.DeactivateStasis();
            }

            if (_attachable.PickupableItem.Rigidbody != null)
                _attachable.PickupableItem.Rigidbody.useGravity = true;

            _attachable.AttachTo(point, -1, false, false);

        }
    }

    /// <summary>
    /// Only a loose watch schedules the three-second reattach.
    /// </summary>
    private void OnWatchDropped(GrabbableItem obj) {
        // If we are dropped , try to re-attach.
        if (_attachedHand == null) {
            tryToReAttachOnDropRoutine = StartCoroutine(TryToReAttachWhenDropped());
        }

    }

    #endregion

    /// <summary>
    /// This instructs the watch to ring and vibrate until the provided number of rings.
    /// </summary>
    public void ResetIndefiniteRinging(int numberOfRings) {
        // JoinCall resets both limits to 3.
        _maxNotificationRings = _maxNotificationVibrations = numberOfRings;
    }

    #region WatchMurderStrap
    /// <summary>
    /// Switches to the skinned straps and plays the state; with autoFinish it switches back to the
    /// static straps 2 s later. Any pending switch is cancelled first, so an older timer can't
    /// freeze a newer animation.
    /// </summary>
    private void PlayAnimation(string anim, bool autoFinish = true) {
        if (waitingToSwitchToStaticRoutine != null) {
            StopCoroutine(waitingToSwitchToStaticRoutine);
            waitingToSwitchToStaticRoutine = null;
        }

        SetStaticMode(false);

        animator.Play(anim);

        if (autoFinish) {
            waitingToSwitchToStaticRoutine = StartCoroutine(WaitAndSetToStatic(2f));
        }
    }

    /// <summary>
    /// Static mode shows the static straps and disables the animator, and skinned mode does the
    /// reverse; a request for the current mode does nothing.
    /// </summary>
    private void SetStaticMode(bool isStatic) {
        if (isStatic != isInStaticMode) {
            isInStaticMode = isStatic;

            strapsStatic.SetActive(isStatic);
            strapsSkinned.SetActive(!isStatic);

            animator.enabled = !isStatic;
        }
    }

    private IEnumerator WaitAndSetToStatic(float t) {
        yield return new WaitForSeconds(t);
        SetStaticMode(true);
        waitingToSwitchToStaticRoutine = null;
    }
    #endregion

    /// <summary>
    /// Per-call progress: the index fields persist between calls, and the randomized list is
    /// reordered as its clips play.
    /// </summary>
    private class CallState {
        public SmartWatchCallData Data;
        public int ImportantClipIndex;
        public int SkippableOrderedClipIndex;
        public List<AudioClip> SkippableRandomizedClips = new List<AudioClip>();
    }
}
