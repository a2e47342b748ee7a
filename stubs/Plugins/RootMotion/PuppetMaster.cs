// Stand-in for Final IK's PuppetMaster (RootMotion.Dynamics): keeps its mapping weight and muscles; no ragdoll is simulated.
using UnityEngine;

namespace RootMotion.Dynamics
{
    public class PuppetMaster : MonoBehaviour
    {
        [Range(0f, 1f)] public float mappingWeight = 1f;
        public Muscle[] muscles = new Muscle[0];
    }
}
