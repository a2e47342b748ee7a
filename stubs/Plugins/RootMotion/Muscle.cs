// Stand-in for PuppetMaster's Muscle (RootMotion.Dynamics): one ragdoll bone and its colliders.
using System;
using UnityEngine;

namespace RootMotion.Dynamics
{
    [Serializable]
    public class Muscle
    {
        public Collider[] colliders = new Collider[0];
    }
}
