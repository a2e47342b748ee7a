// Stand-in for the engine's immediate-mode GUI: keeps its matrix; nothing is drawn.
namespace UnityEngine
{
    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
    }
}
