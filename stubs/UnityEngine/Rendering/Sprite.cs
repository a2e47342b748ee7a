// Stand-in for the engine's Sprite: an image asset that is only passed around; nothing is drawn.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }
}
