// Stand-in for the engine's AnimatorStateInfo: the state an Animator layer is in, by hash, with its time.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly int shortHash;
        readonly int fullHash;
        readonly float normalized;
        readonly float duration;

        internal AnimatorStateInfo(int shortNameHash, int fullPathHash, float normalizedTime, float length)
        {
            shortHash = shortNameHash;
            fullHash = fullPathHash;
            normalized = normalizedTime;
            duration = length;
        }

        public int shortNameHash
        {
            get { return shortHash; }
        }

        public int fullPathHash
        {
            get { return fullHash; }
        }

        public float normalizedTime
        {
            get { return normalized; }
        }

        public float length
        {
            get { return duration; }
        }

        // The name may be the state's own name or its path with the layer ("Base Layer.Idle").
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == fullHash || hash == shortHash;
        }
    }
}
