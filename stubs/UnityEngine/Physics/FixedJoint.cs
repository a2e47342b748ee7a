// Stand-in for the engine's FixedJoint: a joint that holds nothing itself here (no solver).
namespace UnityEngine
{
    public class FixedJoint : Joint
    {
    }
}
