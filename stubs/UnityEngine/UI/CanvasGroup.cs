// Stand-in for the engine's CanvasGroup: keeps alpha (0..1), interactable and blocksRaycasts for a UI subtree; nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        float opacity = 1f;

        public float alpha
        {
            get { return opacity; }
            set { opacity = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }
}
