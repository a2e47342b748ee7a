// Stand-in for the engine's QualitySettings: the settings are kept.
namespace UnityEngine
{
    public sealed class QualitySettings : Object
    {
        // Samples of multisample anti-aliasing: 0 (off), 2, 4 or 8.
        public static int antiAliasing { get; set; } = 2;
    }
}
