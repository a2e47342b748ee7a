// Stand-in for the engine's Animator: keeps parameters and the state last played per layer (its time runs on the engine clock); nothing blends or moves.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();

        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, PlayedState> layers = new Dictionary<int, PlayedState>();
        float speedValue = 1f;

        class PlayedState
        {
            public string name;
            public int shortHash;
            public float startNormalized;
            public float startClock;
            public AnimationClip clip;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed
        {
            get { return speedValue; }
            set
            {
                foreach (PlayedState s in layers.Values)
                {
                    s.startNormalized = NormalizedTime(s);
                    s.startClock = Time.time;
                }
                speedValue = value;
            }
        }

        public int layerCount
        {
            // Gives one layer whenever a controller is set, while Unity reports as many layers as
            // the controller has.
            get { return runtimeAnimatorController == null ? 0 : 1; }
        }

        // Unity's hash is a CRC-32 of the name; names are remembered so a state played by hash keeps its name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (char ch in name)
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            int hash = (int)~crc;
            lock (hashNames)
            {
                hashNames[hash] = name;
            }
            return hash;
        }

        static string ShortName(string name)
        {
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        AnimationClip ClipOf(string stateName)
        {
            return runtimeAnimatorController == null ? null : runtimeAnimatorController.animationClips.FirstOrDefault(c => c != null && c.name == stateName);
        }

        // States are the controller's clips, by clip name, on the base layer.
        public bool HasState(int layerIndex, int stateID)
        {
            return layerIndex == 0 && runtimeAnimatorController != null && runtimeAnimatorController.animationClips.Any(c => c != null && (StringToHash(c.name) == stateID || StringToHash("Base Layer." + c.name) == stateID));
        }

        public int GetLayerIndex(string layerName)
        {
            return layerCount > 0 && layerName == "Base Layer" ? 0 : -1;
        }

        public float GetLayerWeight(int layerIndex)
        {
            return layerWeights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            layerWeights[layerIndex] = weight;
        }

        public void Play(string stateName)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer)
        {
            Play(stateName, layer, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash)
        {
            Play(stateNameHash, -1, float.NegativeInfinity);
        }

        // A normalizedTime of -infinity restarts a new state and keeps the time of the current one.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            int index = layer < 0 ? 0 : layer;
            string name;
            lock (hashNames)
            {
                hashNames.TryGetValue(stateNameHash, out name);
            }
            string shortName = name == null ? null : ShortName(name);
            PlayedState current;
            layers.TryGetValue(index, out current);
            if (float.IsNegativeInfinity(normalizedTime))
            {
                normalizedTime = current != null && current.name == shortName && shortName != null ? NormalizedTime(current) : 0f;
            }
            layers[index] = new PlayedState
            {
                name = shortName,
                shortHash = shortName == null ? stateNameHash : StringToHash(shortName),
                startNormalized = normalizedTime,
                startClock = Time.time,
                clip = shortName == null ? null : ClipOf(shortName)
            };
        }

        /// <summary>
        /// The transition duration is ignored and the new state takes over at once, where Unity
        /// blends the two states over that time.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        // A state without a clip lasts one second, as an empty state does in the engine.
        static float LengthOf(PlayedState s)
        {
            return s.clip != null && s.clip.length > 0f ? s.clip.length : 1f;
        }

        float NormalizedTime(PlayedState s)
        {
            return s.startNormalized + (Time.time - s.startClock) * speedValue / LengthOf(s);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            PlayedState s;
            if (!layers.TryGetValue(layerIndex, out s))
            {
                return new AnimatorStateInfo();
            }
            return new AnimatorStateInfo(s.shortHash, s.name == null ? s.shortHash : StringToHash("Base Layer." + s.name), NormalizedTime(s), LengthOf(s));
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            PlayedState s;
            if (!layers.TryGetValue(layerIndex, out s) || s.clip == null)
            {
                return new AnimatorClipInfo[0];
            }
            return new[] { new AnimatorClipInfo(s.clip, 1f) };
        }

        public void Stop()
        {
            enabled = false;
        }

        T Get<T>(int id)
        {
            object value;
            // A parameter that was never set reads as the type's default without a warning, and
            // the setters add any name, whereas Unity warns about a parameter the controller does
            // not define.
            return parameters.TryGetValue(id, out value) && value is T ? (T)value : default(T);
        }

        /// <summary>
        /// The trigger stays set until ResetTrigger, as no state machine here consumes it the way
        /// Unity's transitions do.
        /// </summary>
        public void SetTrigger(string name)
        {
            parameters[StringToHash(name)] = true;
        }

        public void SetTrigger(int id)
        {
            parameters[id] = true;
        }

        public void ResetTrigger(string name)
        {
            parameters[StringToHash(name)] = false;
        }

        public void ResetTrigger(int id)
        {
            parameters[id] = false;
        }

        public void SetBool(string name, bool value)
        {
            parameters[StringToHash(name)] = value;
        }

        public void SetBool(int id, bool value)
        {
            parameters[id] = value;
        }

        public bool GetBool(string name)
        {
            return Get<bool>(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            return Get<bool>(id);
        }

        public void SetFloat(string name, float value)
        {
            parameters[StringToHash(name)] = value;
        }

        public void SetFloat(int id, float value)
        {
            parameters[id] = value;
        }

        public float GetFloat(string name)
        {
            return Get<float>(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            return Get<float>(id);
        }

        public void SetInteger(string name, int value)
        {
            parameters[StringToHash(name)] = value;
        }

        public void SetInteger(int id, int value)
        {
            parameters[id] = value;
        }

        public int GetInteger(string name)
        {
            return Get<int>(StringToHash(name));
        }

        public int GetInteger(int id)
        {
            return Get<int>(id);
        }
    }
}
