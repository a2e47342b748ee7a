// Stand-in for the engine's PhysicMaterial: a surface asset that colliders hold; nothing bounces, so it keeps no values.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
    }
}
