using LanlaLin.PlaySpaceCustomizer;
using UnityEngine;

namespace LanlaLin.Audio
{
    // Picks the animator controller made for the player's room width: 2, 2.5 or 3 meters. FoleyController
    // picks the matching foley by PlayspaceSizeToUse.
    public class PlayspaceDependentAnimator : MonoBehaviour
    {
        private const float SMALL_PLAYSPACE_X = 2f;
        private const float MEDIUM_PLAYSPACE_X = 2.5f;
        private const float LARGE_PLAYSPACE_X = 3f;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private RuntimeAnimatorController smallRoomController;

        [SerializeField]
        private RuntimeAnimatorController mediumRoomController;

        [SerializeField]
        private RuntimeAnimatorController largeRoomController;

        public float PlayspaceSizeToUse { get; private set; }

        private void Awake()
        {
            // Without a room configuration the room counts as large, as elsewhere in the game. A width
            // below 2.5 is small, below 3 medium.
            float width = Room.hasActiveConfiguration ? Room.activeRoom.configuration.sizeInMeters.x : LARGE_PLAYSPACE_X;
            if (width < MEDIUM_PLAYSPACE_X)
            {
                PlayspaceSizeToUse = SMALL_PLAYSPACE_X;
                animator.runtimeAnimatorController = smallRoomController;
            }
            else if (width < LARGE_PLAYSPACE_X)
            {
                PlayspaceSizeToUse = MEDIUM_PLAYSPACE_X;
                animator.runtimeAnimatorController = mediumRoomController;
            }
            else
            {
                PlayspaceSizeToUse = LARGE_PLAYSPACE_X;
                animator.runtimeAnimatorController = largeRoomController;
            }
        }
    }
}
