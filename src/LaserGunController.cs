/*
 * Fires pooled laser beams from a muzzle point, with a muzzle flash, a barrel animation, a random
 * firing sound and an optional haptic pulse on the holding hand. The first Shoot call starts a
 * coroutine that plays a safety voice clip and only afterwards turns the safety flag on. Shoot
 * fires only while that flag is on, so shots made during the clip return null. A shot sets
 * isShooting and clears readyToFire. TurnOffMuzzleFlash, invoked durationOfShot seconds later,
 * clears isShooting and re-arms the gun only in full auto; otherwise only SetUpGun or the
 * ReadyToFire setter re-arms it.
 */
#region

using System.Collections;
using Gi.MultiSceneGameObject;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Random = UnityEngine.Random;

#endregion

public class LaserGunController : MonoBehaviour
{
    private const int HAPTICS_CLICK_PULSE_RATE_MCIRO_SEC = 4000;
    private const float HAPTICS_CLICK_LENGTH_SECONDS = 0.2f;
    private HapticInfoObject hapticObject;
    [SerializeField] private Transform FireFromPoint;
    [SerializeField] private GameObject muzzleFlashParticle;

    /// <summary>
    /// True from a shot until TurnOffMuzzleFlash runs, and it blocks every Shoot call in that time,
    /// in full auto too.
    /// </summary>
    private bool isShooting;

    private LoopingObjectPool<GameObject> beamPool;
    private bool isShootSound;
    [SerializeField] private GameObject beamPrefab;
    [SerializeField] private Animator barrelKick;
    [SerializeField] private AudioClip chargeUp;
    [SerializeField] private AudioClip[] fireClips;
    [SerializeField] private AudioClip safetyVOClip;
    [SerializeField] private AudioSourceHelper lorvevelAudioSource;
    [SerializeField] private float durationOfShot = 0.25f;
    [SerializeField] private bool fullAuto;
    [SerializeField] private Collider[] colliders;
    [SerializeField] private int numberToPool = 5;

    private bool readyToFire;

    private bool isSafetyEnabled;
    public bool IsShooting { get { return isShooting; } set { isShooting = value; } }

    public bool IsShootSound { get { return isShootSound; } set { isShootSound = value; } }

    public bool Safety { get { return isSafetyEnabled; } set { isSafetyEnabled = value; } }

    public bool ReadyToFire { get { return readyToFire; } set { readyToFire = value; } }

    /// <summary>
    /// Set when the safety voice coroutine starts and cleared by RemoveGun, so each new hold
    /// replays the voice on its first trigger pull.
    /// </summary>
    private bool safetyVOStarted;
    private HapticsController hapticsController;

    private Coroutine reverseSafetyVOCoroutine;

    // Use this for initialization
    private void Start()
    {
        Transform transientRoot = GlobalStorage.Instance.TransientRoot;
        beamPool = new LoopingObjectPool<GameObject>(beamPrefab, numberToPool, transientRoot);
        hapticObject = new HapticInfoObject(HAPTICS_CLICK_PULSE_RATE_MCIRO_SEC, HAPTICS_CLICK_LENGTH_SECONDS);
        // Created deactivated; Shoot restarts it before handing it to the hand's haptics
        // controller.
        hapticObject.DeactiveHaptic();
    }

    private void OnDestroy()
    {
        if (beamPool != null)
        {
            for (int i = 0; i < numberToPool; i++)
            {
                // Fetches numberToPool beams at a point far above the origin and destroys each
                // non-null one; clearing beamPool afterwards makes a repeat call do nothing.
                GameObject beam = beamPool.Fetch(Vector3.up * 1000, Quaternion.identity);
                if (beam != null) Destroy(beam.gameObject);
            }

            beamPool = null;
        }
    }

    public void SetUpGun(HandController hand)
    {
        hapticsController = hand.GetComponent<HapticsController>();
        readyToFire = true;
    }

    public void RemoveGun()
    {
        if (hapticsController != null)
        {
            hapticsController.RemoveHaptic(hapticObject);
        }
        // Only a voice clip still in progress is cut off, because once the coroutine has set the
        // safety flag there is nothing left to stop. StopAllCoroutines ends every coroutine on
        // this component, not just that one, and resetting safetyVOStarted lets the next Shoot
        // replay the voice.
        if (safetyVOStarted && !isSafetyEnabled)
        {
            if (reverseSafetyVOCoroutine != null)
            {
                StopAllCoroutines();
            }
            lorvevelAudioSource.Stop();
            safetyVOStarted = false;
        }
    }

    public RickGunLaserBeamController Shoot()
    {
        // Blocks overlapping shots until TurnOffMuzzleFlash runs; in full auto with durationOfShot
        // 0.25 this caps fire at one beam per 0.25 s.
        if (isShooting) return null;

        if (!safetyVOStarted)
        {
            // StartCoroutine runs the coroutine up to its first yield at once, so with no
            // safetyVOClip the safety flag is already on when this returns and the same call can
            // fire.
            reverseSafetyVOCoroutine = StartCoroutine(TurnOnReverseSafety());
        }
        // Full auto ignores readyToFire, so isShooting alone spaces its shots.
        if (readyToFire || fullAuto)
        {
            if (isSafetyEnabled)
            {
                if (hapticsController != null)
                {
                    hapticObject.Restart();
                    hapticsController.AddNewHaptic(hapticObject);
                }
                RickGunLaserBeamController beam = beamPool.Fetch(FireFromPoint.position, FireFromPoint.rotation)
                    .GetComponent<RickGunLaserBeamController>();
                isShooting = true;
                // Keeps the beam from hitting the gun's own colliders.
                beam.SetCollidersToIgnore(colliders);
                beam.gameObject.SetActive(true);
                muzzleFlashParticle.transform.position = FireFromPoint.position;
                muzzleFlashParticle.SetActive(true);
                muzzleFlashParticle.GetComponent<ParticleSystem>().Play();
                if(barrelKick != null)
                {
                    barrelKick.Play("HandBlasterBarrel");
                }
                // Invoke finds the method by its string name, so TurnOffMuzzleFlash must keep that
                // exact name.
                Invoke("TurnOffMuzzleFlash", durationOfShot);
                ShootSound();
                readyToFire = false;
                return beam;
            }
        }
        return null;
    }

    private void TurnOffMuzzleFlash()
    {
        isShooting = false;
        muzzleFlashParticle.SetActive(false);
        if (fullAuto)
        {
            readyToFire = true;
        }
    }

    private IEnumerator TurnOnReverseSafety()
    {
        safetyVOStarted = true;

        if (safetyVOClip != null)
        {
            lorvevelAudioSource.Play(safetyVOClip);
            yield return new WaitForSeconds(safetyVOClip.length);
        }

        isSafetyEnabled = true;
        yield return null;
    }

    public void JokeShoot()
    {
        lorvevelAudioSource.Play(safetyVOClip);
        // Plays the voice clip, then only the firing sound after the clip's length; no beam is
        // fired and no state changes apart from isShootSound.
        TimeManager.Invoke(ShootSound, safetyVOClip.length);
    }

    private void ShootSound()
    {
        isShootSound = true;
        // Random.Range with ints excludes the upper bound, so with three clips the index is 0, 1
        // or 2.
        AudioClip chosenClip = fireClips[Random.Range(0, fireClips.Length)];
        lorvevelAudioSource.Play(chosenClip);
        // isShootSound stays true for the length of the chosen clip.
        TimeManager.Invoke(SetFalseShootSound, chosenClip.length);
    }

    private void SetFalseShootSound()
    {
        isShootSound = false;
    }
}
