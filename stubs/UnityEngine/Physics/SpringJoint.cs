// Stand-in for the engine's SpringJoint: keeps its spring and damper values (no solver).
namespace UnityEngine
{
    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;

        public float damper { get; set; } = 0.2f;
    }
}
