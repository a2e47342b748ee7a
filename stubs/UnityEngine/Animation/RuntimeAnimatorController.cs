// Stand-in for the engine's RuntimeAnimatorController: an animator asset; its states are its clips, named after them.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_AnimationClips = new AnimationClip[0];

        public AnimationClip[] animationClips
        {
            get { return m_AnimationClips; }
        }
    }
}
