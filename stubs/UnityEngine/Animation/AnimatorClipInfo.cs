// Stand-in for the engine's AnimatorClipInfo: a clip an Animator layer is playing and its weight.
namespace UnityEngine
{
    public struct AnimatorClipInfo
    {
        readonly AnimationClip playedClip;
        readonly float playedWeight;

        internal AnimatorClipInfo(AnimationClip clip, float weight)
        {
            playedClip = clip;
            playedWeight = weight;
        }

        public AnimationClip clip
        {
            get { return playedClip; }
        }

        public float weight
        {
            get { return playedWeight; }
        }
    }
}
