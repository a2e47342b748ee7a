// Stand-in for the engine's AnimationState: a clip in a legacy Animation, its time running on the engine clock while enabled.
using System;

namespace UnityEngine
{
    [Serializable]
    public sealed class AnimationState
    {
        internal Animation owner;
        AnimationClip stateClip;
        string stateName;
        float speedValue = 1f;
        [NonSerialized] bool playing;
        [NonSerialized] float stateTime;
        [NonSerialized] float clock;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            this.owner = owner;
            stateClip = clip;
            stateName = name;
        }

        public AnimationClip clip
        {
            get { return stateClip; }
        }

        public string name
        {
            get { return stateName; }
        }

        /// <summary>
        /// Only stored here; Unity blends clips by this weight.
        /// </summary>
        public float weight { get; set; } = 1f;

        public float length
        {
            get { return stateClip.length; }
        }

        // Brings the time up to the engine clock; a clip that plays once stops past either end and rewinds.
        void Advance()
        {
            if (playing)
            {
                stateTime += (Time.time - clock) * speedValue;
                WrapMode mode = stateClip.wrapMode != WrapMode.Default ? stateClip.wrapMode : owner.wrapMode;
                if ((mode == WrapMode.Once || mode == WrapMode.Default) && (stateTime > length || stateTime < 0f))
                {
                    playing = false;
                    stateTime = 0f;
                }
            }
            clock = Time.time;
        }

        /// <summary>
        /// Nothing is sampled here: an enabled state moves no bones or transforms, unlike Unity.
        /// </summary>
        public bool enabled
        {
            get
            {
                Advance();
                return playing;
            }
            set
            {
                Advance();
                playing = value;
            }
        }

        public float time
        {
            get
            {
                Advance();
                return stateTime;
            }
            set
            {
                Advance();
                stateTime = value;
            }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        public float speed
        {
            get { return speedValue; }
            set
            {
                Advance();
                speedValue = value;
            }
        }
    }
}
