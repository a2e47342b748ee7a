using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // Plays a puff of smoke with a sound at a point, e.g. where the washer swaps a laundry item. Each
    // puff is its own copy, so several can play at once.
    public class PoofController : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem poofPrefab;
        [SerializeField]
        private AudioClip poofClip;
        [SerializeField]
        private float poofLifetime = 2f;

        public void createPoof(Vector3 position)
        {
            ParticleSystem poof = Instantiate(poofPrefab, position, Quaternion.identity, this.GetTransientSceneRoot());
            poof.Play();
            Destroy(poof.gameObject, poofLifetime);
            AudioManager.Instance.Play(poofClip, position);
        }
    }
}
