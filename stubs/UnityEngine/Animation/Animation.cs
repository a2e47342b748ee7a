// Stand-in for the engine's legacy Animation: keeps its clips as states and plays them on the engine clock; nothing is posed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        AnimationClip defaultClip;
        List<AnimationState> states = new List<AnimationState>();

        // The default clip is always one of the states, as the editor keeps it.
        public AnimationClip clip
        {
            get { return defaultClip; }
            set
            {
                defaultClip = value;
                if (value != null && this[value.name] == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public WrapMode wrapMode { get; set; }

        public bool isPlaying
        {
            get { return isActiveAndEnabled && states.Any(s => s.enabled); }
        }

        public AnimationState this[string name]
        {
            get { return states.FirstOrDefault(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState(this, clip, newName));
        }

        public bool Play()
        {
            return defaultClip != null && Play(defaultClip.name);
        }

        // Stops the other states; the played one goes on from its time (a stopped or finished state is at 0).
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            if (!isActiveAndEnabled)
            {
                return false;
            }
            foreach (AnimationState other in states)
            {
                if (other != state)
                {
                    other.enabled = false;
                    other.time = 0f;
                }
            }
            state.enabled = true;
            state.weight = 1f;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState state in states)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public void Sample()
        {
        }
    }
}
