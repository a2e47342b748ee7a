// Stand-in for the engine's UnityEngine.Rendering namespace, which scripts import: its ShadowCastingMode enum.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
