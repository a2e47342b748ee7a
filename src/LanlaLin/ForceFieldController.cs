using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // A force-field trigger that beams strike: each impact ripples its particles and plays a hit sound.
    public class ForceFieldController : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem impactParticles;
        [SerializeField]
        private AudioClip[] impactClips;

        public void Impact()
        {
            impactParticles.Play();
            AudioManager.Instance.Play(impactClips[Random.Range(0, impactClips.Length)], transform);
        }
    }
}
