/*
 * Drives a computer prop for brain effects: it animates the monitor and mouse in and out, powers
 * the ComputerController on and off, shows fried effects and tracks the repair of its vital parts.
 * Reveal and Conceal run as coroutines guarded by isInMotion, so only one sequence runs at a time.
 * Each effect-facing method calls Complete when done, and the parameterless overloads pass null to
 * skip that. Awake maps each vital attach point to its part particles, renderer and sound loop by
 * array index. OnEnable subscribes to the attach and door events and respawns broken parts, which
 * the attach handler then watches so it can raise the repair event once every point holds a valid
 * part.
 */
using UnityEngine;
using LanlaLin;
using System.Collections;
using System.Collections.Generic;
using LanlaLin.Audio;
using LanlaLin.Computer;

public class BrainControlledModule_Computer : LanlaLin.Brain.BrainControlledModule
{
    /// <summary>
    /// Animator state names played on _mouseRootAnimator for the reveal and conceal moves.
    /// </summary>
    private const string ANIM_MOUSE_REVEAL = "ComputerMouseReveal";
    private const string ANIM_MOUSE_CONCEAL = "ComputerMouseConceal";

    [System.Serializable]
    public class VitialComputerAttachPoints
    {
        public AttachablePoint attachPoint;
        public AttachableItem brokenPart;
        public AttachableItem workingPart;
    }

    #region SerializeFields

    [SerializeField]
    private ComputerController _computer;

    [SerializeField]
    private GrabbableItem _mouseGrabbable;

    [SerializeField]
    private Animation _monitorRootAnimation;

    [SerializeField]
    private Animator _mouseRootAnimator;

    /// <summary>
    /// Deactivated by RevealAsync and reactivated by ConcealAsync, through SetObjectsHidden.
    /// </summary>
    [SerializeField]
    private GameObject[] objectsToHideWhenConcealed;

    [SerializeField]
    private AudioSourceHelper _monitorRootAudio;

	[SerializeField]
	private AudioSourceHelper _mouseRootAudio;

	[SerializeField]
	private AudioSourceHelper _towerAudio;

    [SerializeField]
    private AudioClip _monitorRevealClip;

    [SerializeField]
    private AudioClip _monitorConcealClip;

    [SerializeField]
    private AudioClip _mouseRevealClip;

    [SerializeField]
    private AudioClip _mouseConcealClip;

    [SerializeField]
    private AudioClip _towerFriedClip;

    [SerializeField]
    private AudioClip _towerBootClip;

    [SerializeField]
    private Material _towerFixedMaterial;

    [SerializeField]
    private AttachablePoint _fuseAttachablePoint;

    [SerializeField]
    private Animator _doorAnimator;

    [SerializeField]
    private ParticleSystem[] _friedParticles;
    
    [SerializeField]
    private ParticleSystem[] _partsFriedParticles;

    [SerializeField]
    private Renderer[] _partsFixedRenderers;

    [SerializeField]
    private AudioSourceHelper[] _friedSoundLoops;

    [SerializeField]
    private WorldItemData[] _invalidAttachableItems; //these are items that don't fix the computer (therefore treated as false items);

	[SerializeField]
	private HingeOpenedClosedEventController[] computerDoors;

    /// <summary>
    /// Looked up by the attach point given in the attach and detach handlers; all three are filled
    /// in Awake.
    /// </summary>
    private Dictionary<AttachablePoint, ParticleSystem> _repairAttachPointsDictionary;
    private Dictionary<AttachablePoint, Renderer> _partsFixedRenderersDictionary;
    private Dictionary<AttachablePoint, AudioSourceHelper> _friedSoundDictionary; 

    [SerializeField]
    private VitialComputerAttachPoints[] _vitialComputerAttachPoints;

    #endregion SerializeFields

    /// <summary>
    /// Set for the whole length of a reveal or conceal coroutine. Further reveal or conceal
    /// requests are refused while it is true.
    /// </summary>
    private bool isInMotion = false;


    #region Methods

    #region Unity

    /// <summary>
    /// Builds the three lookups by matching index: point i maps to _partsFriedParticles[i],
    /// _partsFixedRenderers[i] and _friedSoundLoops[i]. Those arrays must be at least as long as
    /// _vitialComputerAttachPoints and in the same order. If a point appears twice, its later entry
    /// wins.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        _repairAttachPointsDictionary = new Dictionary<AttachablePoint, ParticleSystem>();
        for (int i = 0; i < _vitialComputerAttachPoints.Length; i++)
        {
            _repairAttachPointsDictionary[_vitialComputerAttachPoints[i].attachPoint] = _partsFriedParticles[i];
        }

        _partsFixedRenderersDictionary = new Dictionary<AttachablePoint, Renderer>();
        for (int i = 0; i < _vitialComputerAttachPoints.Length; i++)
        {
            _partsFixedRenderersDictionary[_vitialComputerAttachPoints[i].attachPoint] = _partsFixedRenderers[i];
        }

        _friedSoundDictionary = new Dictionary<AttachablePoint, AudioSourceHelper>();
        for (int i = 0; i < _vitialComputerAttachPoints.Length; i++)
        {
            _friedSoundDictionary[_vitialComputerAttachPoints[i].attachPoint] = _friedSoundLoops[i];
        }
    }

	protected override void OnEnable()
	{
		base.OnEnable();

        for (int i = 0; i < _vitialComputerAttachPoints.Length; i++)
        {
            _vitialComputerAttachPoints[i].attachPoint.OnObjectWasAttached += RepairAttachPoint_OnObjectWasAttached;
            _vitialComputerAttachPoints[i].attachPoint.OnObjectWasDetached += RepairAttachPoint_OnObjectWasDetached;
        }
        _fuseAttachablePoint.OnObjectWasAttached += OnFuseWasAttached;

        for (int i = 0; i < computerDoors.Length; i++)
        {
            if (computerDoors[i] != null)
            {
                computerDoors[i].HingeOpened += OnComputerDoorOpened;
            }
        }

        // Each enable replaces whatever is attached with fresh broken parts; the null effect means
        // nothing is completed.
        SpawnAndAttachComputerParts(null, true);
    }

	protected override void OnDisable()
	{
		base.OnDisable();

        for (int i = 0; i < _vitialComputerAttachPoints.Length; i++)
        {
            _vitialComputerAttachPoints[i].attachPoint.OnObjectWasAttached -= RepairAttachPoint_OnObjectWasAttached;
            _vitialComputerAttachPoints[i].attachPoint.OnObjectWasDetached -= RepairAttachPoint_OnObjectWasDetached;
        }

        _fuseAttachablePoint.OnObjectWasAttached -= OnFuseWasAttached;

        for (int i = 0; i < computerDoors.Length; i++)
        {
            if (computerDoors[i] != null)
            {
                computerDoors[i].HingeOpened -= OnComputerDoorOpened;
            }
        }
    }

    #endregion Unity

    public void Reveal()
    {
        Reveal(null);
    }

    public void Reveal(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        if (!isInMotion)
        {
            StartCoroutine(RevealAsync(requestingEffect, false));
        }
        else
        {
            Debug.LogWarning("Computer is already in motion. Cannot initiate revealing sequence.");
            // Completes at once so the requesting effect does not wait on a sequence that never
            // starts.
            if (requestingEffect != null) Complete(requestingEffect);
        }
    }

    public void RevealImmediate(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        if (!isInMotion)
        {
            StartCoroutine(RevealAsync(requestingEffect, true));
        }
        else
        {
            Debug.LogWarning("Computer is already in motion. Cannot initiate revealing sequence.");
            if (requestingEffect != null) Complete(requestingEffect);
        }
    }

    public void Conceal()
    {
        Conceal(null);
    }

    public void Conceal(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        if (!isInMotion)
        {
            StartCoroutine(ConcealAsync(requestingEffect, false));
        }
        else
        {
            Debug.LogWarning("Computer is already in motion. Cannot initiate concealing sequence.");
            if (requestingEffect != null) Complete(requestingEffect);
        }
    }

    public void ConcealImmediate(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        if (!isInMotion)
        {
            StartCoroutine(ConcealAsync(requestingEffect, true));
        }
        else
        {
            Debug.LogWarning("Computer is already in motion. Cannot initiate concealing sequence.");
            if (requestingEffect != null) Complete(requestingEffect);
        }
    }

    public void TurnOn()
    {
        TurnOn(null);
    }

    public void TurnOn(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        // Passes false for a non-immediate start and plays the boot sound. TurnOnImmediate passes
        // true and stays silent.
        _computer.TurnOn(false);
        _towerAudio.Play(_towerBootClip);

        if (requestingEffect != null) Complete(requestingEffect);
    }

    public void TurnOnImmediate(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        _computer.TurnOn(true);

        if (requestingEffect != null) Complete(requestingEffect);
    }

    public void TurnOff()
    {
        TurnOff(null);
    }

    public void TurnOff(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        _computer.TurnOff();

        if (requestingEffect != null) Complete(requestingEffect);
    }

    public void Reboot()
    {
        Reboot(null);
    }

    public void Reboot(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        // Off then on within one call, with no wait between them.
        _computer.TurnOff();
        _computer.TurnOn(false);

        if (requestingEffect != null) Complete(requestingEffect);
    }

    public void Fry()
    {
        Fry(null);
    }

    public void Fry(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        for (int i = 0; i < _friedParticles.Length; i++)
        {
            _friedParticles[i].Play(true);
        }

        // Uses this array's length to index _friedSoundLoops too, so both arrays are walked in
        // step.
        for (int i = 0; i < _partsFriedParticles.Length; i++)
        {
            _partsFriedParticles[i].Play(true);
            _friedSoundLoops[i].Play();
        }

        _towerAudio.Play(_towerFriedClip);

        _computer.GetDevice<PSUDevice>().Fry();

        if (requestingEffect != null) Complete(requestingEffect);
    }

    public void Unfry()
    {
        Unfry(null);
    }

    /// <summary>
    /// Stops only the general fried particles and the PSU fault. Per-part particles and loop sounds
    /// keep running until their part is detached.
    /// </summary>
    public void Unfry(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        for (int i = 0; i < _friedParticles.Length; i++)
        {
            _friedParticles[i].Stop(true);
        }

        _computer.GetDevice<PSUDevice>().Unfry();

        if (requestingEffect != null) Complete(requestingEffect);
    }

    public void SetInfected(bool isInfected)
    {
        SetInfected(null, isInfected);
    }

    public void SetInfected(LanlaLin.Brain.BrainEffectInstance requestingEffect, bool isInfected)
    {
        // Reads the saved desktop state, creating one if none exists, flips only the infection
        // flag and writes it back under the same key.
        DesktopProgramState savedState = _computer.HardDrive.LoadOrCreateData<DesktopProgramState>("DesktopState");
        savedState.IsInfected = isInfected;

        _computer.HardDrive.SaveData("DesktopState", savedState);

        if (requestingEffect != null) Complete(requestingEffect);
    }

    private IEnumerator RevealAsync(LanlaLin.Brain.BrainEffectInstance requestingEffect, bool immediate)
    {
        isInMotion = true;

        _monitorRootAnimation.Play();

		// Forces forward playback, since ConcealAsync leaves the speed at -1.
		_monitorRootAnimation[_monitorRootAnimation.clip.name].speed = 1;

		if (immediate)
		{
			// Jumps to the end of the clip instead of waiting for it to play.
			_monitorRootAnimation[_monitorRootAnimation.clip.name].normalizedTime = 1;
		}
		else
		{

			_monitorRootAudio.Play(_monitorRevealClip);

			while (_monitorRootAnimation.isPlaying)
			{
				yield return null;
			}
		}

        _mouseRootAnimator.Play(ANIM_MOUSE_REVEAL);
        // A speed of 1000 makes the mouse animation finish almost at once in immediate mode.
        _mouseRootAnimator.speed = immediate ? 1000 : 1;

        _computer.TurnOn(immediate);

        if (!immediate) 
		{
			_towerAudio.Play(_towerBootClip);
		}

        // The mouse can only be grabbed after a reveal. ConcealAsync disables this again.
        _mouseGrabbable.enabled = true;

        SetObjectsHidden(true);

        isInMotion = false;

        if (requestingEffect != null) Complete(requestingEffect);
    }

    private IEnumerator ConcealAsync(LanlaLin.Brain.BrainEffectInstance requestingEffect, bool immediate)
    {
        isInMotion = true;

        SetObjectsHidden(false);

        // Releases the mouse from the hand before disabling the grab component, so no hand is left
        // holding a disabled grabbable.
        if (_mouseGrabbable.IsCurrInHand) _mouseGrabbable.CurrInteractableHand.TryRelease(true, true);
        _mouseGrabbable.enabled = false;

        _computer.TurnOff();

        _mouseRootAnimator.Play(ANIM_MOUSE_CONCEAL);
        _mouseRootAnimator.speed = immediate ? 1000 : 1;

        _monitorRootAnimation.Play();
        // Playing the reveal clip backward from its end (normalizedTime 1, speed -1) gives the
        // conceal motion.
        _monitorRootAnimation[_monitorRootAnimation.clip.name].normalizedTime = 1; //start at the end
        _monitorRootAnimation[_monitorRootAnimation.clip.name].speed = -1;

		if (immediate)
		{
			// Immediate mode jumps straight to the start of the clip, which is the fully concealed
			// pose.
			_monitorRootAnimation[_monitorRootAnimation.clip.name].normalizedTime = 0;
		}
		else
		{
			_monitorRootAudio.Play(_monitorConcealClip);

			while (_monitorRootAnimation.isPlaying)
			{
				yield return null;
			}
		}

        isInMotion = false;

        if (requestingEffect != null) Complete(requestingEffect);
    }

    private void RepairAttachPoint_OnObjectWasDetached(AttachablePoint point, AttachableItem item)
    {
        // Removing a part stops that slot's smoke particles and fried sound loop.
        _repairAttachPointsDictionary[point].Stop(true);
        _friedSoundDictionary[point].Stop();
    }

    /// <summary>
    /// Applies the fixed material to the slot just filled, then checks every slot. The check
    /// returns early if any slot is empty or its first attached item's data is in
    /// _invalidAttachableItems. For example, with three slots and only two filled, it returns at
    /// the empty one and nothing more happens. Only when all slots hold valid parts does it disable
    /// pickup on each part and raise COMPUTER_REPAIRED.
    /// </summary>
    private void RepairAttachPoint_OnObjectWasAttached(AttachablePoint point, AttachableItem item)
    {
        _partsFixedRenderersDictionary[point].material = _towerFixedMaterial;

        for (int i = 0; i < _vitialComputerAttachPoints.Length; i++)
		{
			if (!_vitialComputerAttachPoints[i].attachPoint.IsOccupied)
			{
				return;
			}

            for (int j = 0; j < _invalidAttachableItems.Length; j++)
            {
                if (_vitialComputerAttachPoints[i].attachPoint.AttachedItems[0].GetComponent<WorldItem>().Data == _invalidAttachableItems[j])
                {
                    return;
                }
            }
        }

		for (int i = 0; i < _vitialComputerAttachPoints.Length; i++)
		{
			_vitialComputerAttachPoints[i].attachPoint.GetAttachedObject(0).PickupableItem.enabled = false;
		}

		// all occupied, do the thing!!!

		WorldEventsManager.Instance.EventOccurredNoItem("COMPUTER_REPAIRED");
    }

    /// <summary>
    /// A fuse whose item data is in the invalid list leaves the door open; any other fuse triggers
    /// the door's close animation.
    /// </summary>
    private void OnFuseWasAttached(AttachablePoint point, AttachableItem item)
    {
        for (int i = 0; i < _invalidAttachableItems.Length; i++)
        {
            if (item.GetComponent<WorldItem>().Data == _invalidAttachableItems[i])
            {
                return;
            }
        }

        _doorAnimator.SetTrigger("close");
    }

    /// <summary>
    /// Turning off looping on the running fried particles lets them finish their current cycle and
    /// die out instead of stopping abruptly.
    /// </summary>
    private void OnComputerDoorOpened()
    {
        for (int j = 0; j < _friedParticles.Length; j++)
        {
            if (_friedParticles[j].isPlaying)
            {
                _friedParticles[j].loop = false;
            }
        }
    }

    /// <summary>
    /// true deactivates every listed object and false activates them.
    /// </summary>
    private void SetObjectsHidden(bool isHidden)
    {
        for (int i = 0; i < objectsToHideWhenConcealed.Length; i++)
        {
            objectsToHideWhenConcealed[i].SetActive(!isHidden);
        }
    }

    /// <summary>
    /// For each slot, destroys the first attached item if the slot is occupied, then instantiates
    /// and attaches the broken or working prefab. Only AttachedItems[0] is removed, so a slot
    /// holding more than one item keeps the others.
    /// </summary>
    public void SpawnAndAttachComputerParts(LanlaLin.Brain.BrainEffectInstance requestingEffect, bool useBrokenParts)
    {
        for (int i = 0; i < _vitialComputerAttachPoints.Length; i++)
        {
            if (_vitialComputerAttachPoints[i].attachPoint.IsOccupied)
            {
                AttachableItem p = _vitialComputerAttachPoints[i].attachPoint.AttachedItems[0];
                // Detaches before destroying so the attach point no longer refers to the destroyed
                // object.
                p.Detach(false, false);
                Destroy(p.gameObject);
            }
            AttachableItem newPart = Instantiate(useBrokenParts ? _vitialComputerAttachPoints[i].brokenPart : _vitialComputerAttachPoints[i].workingPart);
            newPart.AttachTo(_vitialComputerAttachPoints[i].attachPoint, -1, false, true);
        }

        if (requestingEffect != null) Complete(requestingEffect);
    }

    #endregion Methods

}
