using UnityEngine;

namespace LanlaLin
{
    // Sits on the open-wrist prefab that WristOpener spawns on a hand. Init links it to that hand
    // (to tell grabs by the wrist's own hand) and to the WristOpener that can close the wrist again.
    public class OpenWristInteractionHandler : MonoBehaviour
    {
        [HideInInspector]
        public WristOpener wristOpener;

        private InteractionHandController interactionHand;

        public InteractionHandController InteractionHand
        {
            get { return interactionHand; }
        }

        public void Init(AnimatedHandController animatedHandController)
        {
            interactionHand = animatedHandController.GetComponentInParent<InteractionHandController>();
            wristOpener = GetComponentInParent<WristOpener>();
            if (wristOpener == null)
            {
                wristOpener = animatedHandController.GetComponentInChildren<WristOpener>(true);
            }
        }
    }
}
