using UnityEngine;

namespace LanlaLin.Audio
{
    /// <summary>
    /// Holds three FoleyAnimationTrigger variants for one animation. FoleyController picks the
    /// large, medium or small variant for playspace sizes 3, 2.5 or 2.
    /// </summary>
    [CreateAssetMenu(menuName = "Tools/PlayspaceDependentFoley")]
    public class PlayspaceDependentFoley : ScriptableObject
    {
        [Header("Settings")]
        public string animationString; // This animation string, no matter what you need to set this manually or set isNameShortened to true and name the animation with a letter then underscore, ex:  "a_nameofanimation"

        [SerializeField]
        private bool isNameShortened;


        [Header("Playspace Foley Animation Triggers")]
        public FoleyAnimationTrigger largeRoomFoleyAnimation;
        public FoleyAnimationTrigger mediumRoomFoleyAnimation;
        public FoleyAnimationTrigger smallRoomFoleyAnimation;


        public string GetAnimationName()
        {
            string animationName;

            if (isNameShortened)
            {
                // Same rule as FoleyAnimationTrigger: text through the first underscore is
                // dropped, and with no underscore the whole string is kept. The result must match
                // the name passed to PlayFoleyForAnimation.
                animationName = animationString.Substring(animationString.IndexOf('_') + 1);
            }
            else
            {
                animationName = animationString;
            }

            return animationName;
        }
    }
}
