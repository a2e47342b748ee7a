using UnityEngine;

namespace LanlaLin.Audio
{
    /// <summary>
    /// Maps one animation name to a set of timed audio events.
    /// </summary>
    [CreateAssetMenu(menuName = "Tools/FoleyAnimationTrigger")]
    public class FoleyAnimationTrigger : ScriptableObject
    {
        public AnimationClip animationName;

        public string animationString;

        [SerializeField]
        private bool getNameByString;

        [SerializeField]
        private bool isNameShortened;

        public AudioEvent[] audioEvents;


        //returns either the animationClips name or the string name depending on which is used.
        public string GetAnimationName()
        {
            // The returned name is the dictionary key in FoleyController, so it must match the
            // string passed to PlayFoleyForAnimation.
            string animationName;
            // If you want to use the string name instead.
            if (getNameByString)
            {
                // If you want to remove the anim_
                if (isNameShortened)
                {
                    // Drops everything through the first underscore, so "anim_walk" becomes
                    // "walk". With no underscore, IndexOf returns -1 and the whole string is kept.
                    animationName = animationString.Substring(animationString.IndexOf('_') + 1);
                }
                else
                {
                    animationName = animationString;
                }
            }
            else if (isNameShortened)
            {
                // Uses the same underscore rule on the clip's name. The animationName field must
                // be assigned here.
                animationName = this.animationName.name.Substring(this.animationName.name.IndexOf('_') + 1);
            }
            else
            {
                animationName = this.animationName.name;
            }

            return animationName;
        }
    }
}
