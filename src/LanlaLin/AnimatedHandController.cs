using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // The visible hand model of one hand. The model is hidden while the hand holds an item and shown
    // again on release; renderers registered as additional (e.g. an object that replaces the hand)
    // are hidden and shown with it.
    public class AnimatedHandController : MonoBehaviour
    {
        [SerializeField]
        private InteractionHandController interactionHand;
        [SerializeField]
        private Renderer[] handRenderers;

        private readonly List<Renderer> additionalRenderersToHide = new List<Renderer>();
        private bool isVisible = true;

        public void RegisterAdditionalRenderersToHide(Renderer[] renderers)
        {
            additionalRenderersToHide.AddRange(renderers);
            SetVisible(isVisible);
        }

        private void Awake()
        {
            if (interactionHand == null)
            {
                interactionHand = GetComponentInParent<InteractionHandController>();
            }
            if (handRenderers == null || handRenderers.Length == 0)
            {
                handRenderers = GetComponentsInChildren<Renderer>(true);
            }
        }

        private void OnEnable()
        {
            if (interactionHand != null)
            {
                interactionHand.OnGrabSuccess += HandGrabbed;
                interactionHand.OnReleasedGrabbable += HandReleased;
                SetVisible(!interactionHand.IsGrabbableCurrInHand);
            }
        }

        private void OnDisable()
        {
            if (interactionHand != null)
            {
                interactionHand.OnGrabSuccess -= HandGrabbed;
                interactionHand.OnReleasedGrabbable -= HandReleased;
            }
        }

        // Both follow the hand's state, since a grab handler may let go again within the grab.
        private void HandGrabbed(InteractionHandController hand, GrabbableItem item)
        {
            SetVisible(!hand.IsGrabbableCurrInHand);
        }

        private void HandReleased(InteractionHandController hand, GrabbableItem item)
        {
            SetVisible(!hand.IsGrabbableCurrInHand);
        }

        private void SetVisible(bool visible)
        {
            isVisible = visible;
            for (int i = 0; i < handRenderers.Length; i++)
            {
                if (handRenderers[i] != null)
                {
                    handRenderers[i].enabled = visible;
                }
            }
            for (int i = 0; i < additionalRenderersToHide.Count; i++)
            {
                if (additionalRenderersToHide[i] != null)
                {
                    additionalRenderersToHide[i].enabled = visible;
                }
            }
        }
    }
}
