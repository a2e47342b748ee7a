using UnityEngine;
using UnityEngine.Audio;

namespace LanlaLin.Audio
{
    // The mixers and the default group new sources route to; loaded from Resources/AudioMixerSettings.
    [CreateAssetMenu(menuName = "Tools/AudioMixerSettings")]
    public class AudioMixerSettings : ScriptableObject
    {
        [SerializeField]
        private AudioMixer spatializerMixer;

        [SerializeField]
        private AudioMixer nonSpatializedMixer;

        [SerializeField]
        private AudioMixerGroup defaultMixerGroup;

        public AudioMixer SpatializerMixer
        {
            get { return spatializerMixer; }
        }

        // Sources routed to this mixer always play 2D.
        public AudioMixer NonSpatializedMixer
        {
            get { return nonSpatializedMixer; }
        }

        public AudioMixerGroup DefaultMixerGroup
        {
            get { return defaultMixerGroup; }
        }
    }
}
