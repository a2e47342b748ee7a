// Stand-in for the engine's GL: low-level drawing state, kept; nothing is drawn.
namespace UnityEngine
{
    public static class GL
    {
        public static bool invertCulling { get; set; }
    }
}
