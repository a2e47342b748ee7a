// Stand-in for the engine's MeshRenderer: draws its MeshFilter's mesh; here it only keeps what a Renderer keeps.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
