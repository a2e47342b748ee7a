// Stand-in for the engine's RenderSettings: the scene's lighting settings are kept.
namespace UnityEngine
{
    public sealed class RenderSettings : Object
    {
        // The engine's default ambient colour for a new scene.
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }
}
