// Stand-in for the engine's AudioMixer: keeps exposed parameters, its groups (a Master group) and snapshots; nothing is mixed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    /// <summary>
    /// Stores set parameters by name and starts with a Master group and a current snapshot.
    /// </summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        readonly List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();

        public AudioMixer()
        {
            groups.Add(new AudioMixerGroup { name = "Master", audioMixer = this });
            snapshots.Add(new AudioMixerSnapshot { name = "Snapshot", audioMixer = this });
            CurrentSnapshot = snapshots[0];
        }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        internal AudioMixerSnapshot CurrentSnapshot { get; set; }

        /// <summary>
        /// Accepts any name and returns true; Unity returns false for an unexposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            return snapshots.FirstOrDefault(s => s.name == name);
        }

        // Groups whose name contains the given sub-path.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.Where(g => g.name.Contains(subPath)).ToArray();
        }

        // The snapshot with the largest weight becomes current; nothing blends.
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            int best = 0;
            for (int i = 1; i < weights.Length; i++)
            {
                best = weights[i] > weights[best] ? i : best;
            }
            CurrentSnapshot = snapshots[best];
        }
    }
}
