using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // A hand-held pistol that fires pooled LaserPistolBeamControllers from its muzzle. It fires only
    // while ReadyToFire: RemoveGun clears it and SetUpGun sets it again for the holding hand, which then
    // feels a click per shot. The joke shot only makes the bang.
    public class ProjectileGunController : MonoBehaviour
    {
        private const float HAPTICS_PULSE_RATE_MICRO_SEC = 3000f;
        private const float HAPTICS_LENGTH_SECONDS = 0.1f;

        [SerializeField]
        private LaserPistolBeamController beamPrefab;
        [SerializeField]
        private int numberToPool = 5;
        [SerializeField]
        private Transform fireFromPoint;
        [SerializeField]
        private ParticleSystem muzzleFlash;
        // The gun's own colliders, which its beams pass through.
        [SerializeField]
        private Collider[] colliders;
        [SerializeField]
        private AudioSourceHelper lorvevelAudioSource;
        [SerializeField]
        private AudioClip[] fireClips;
        [SerializeField]
        private AudioClip jokeShotClip;
        [SerializeField]
        private bool readyToFire = true;

        private LoopingObjectPool<LaserPistolBeamController> beamPool;
        private HapticsController hapticsController;
        private HapticInfoObject hapticObject;

        public bool ReadyToFire { get { return readyToFire; } set { readyToFire = value; } }

        private void Start()
        {
            beamPool = new LoopingObjectPool<LaserPistolBeamController>(beamPrefab, numberToPool, GlobalStorage.Instance.TransientRoot);
            hapticObject = new HapticInfoObject(HAPTICS_PULSE_RATE_MICRO_SEC, HAPTICS_LENGTH_SECONDS);
            hapticObject.DeactiveHaptic();
        }

        private void OnDestroy()
        {
            // The beams live under the transient root; one full round of fetches hands each back once.
            if (beamPool != null)
            {
                for (int i = 0; i < numberToPool; i++)
                {
                    Destroy(beamPool.Fetch(Vector3.zero, Quaternion.identity).gameObject);
                }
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
                hapticsController = null;
            }
            readyToFire = false;
        }

        // Returns the launched beam, or null while not ready. Fetching activates the beam, which
        // launches itself forward from the muzzle.
        public LaserPistolBeamController Shoot()
        {
            if (!readyToFire)
            {
                return null;
            }
            LaserPistolBeamController beam = beamPool.Fetch(fireFromPoint.position, fireFromPoint.rotation);
            beam.SetCollidersToIgnore(colliders);
            muzzleFlash.Play();
            lorvevelAudioSource.Play(fireClips[Random.Range(0, fireClips.Length)]);
            Click();
            return beam;
        }

        public void JokeShoot()
        {
            lorvevelAudioSource.Play(jokeShotClip);
            Click();
        }

        private void Click()
        {
            if (hapticsController != null)
            {
                hapticObject.Restart();
                hapticsController.AddNewHaptic(hapticObject);
            }
        }
    }
}
