// Stand-in for the engine's UI MaskableGraphic: a Graphic that a Mask may clip; keeps the flag only.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }
}
