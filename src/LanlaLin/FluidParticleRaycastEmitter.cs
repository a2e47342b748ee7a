using UnityEngine;

namespace LanlaLin
{
    // Finds where a pour lands: the nearest surface below the spout, and the ParticleImpactZone there if any.
    public class FluidParticleRaycastEmitter
    {
        public struct FluidParticleEmitCollisionInfo
        {
            // MAX_DISTANCE when nothing is hit.
            public float distanceToHit;
            // Null when the fluid lands on a plain surface.
            public ParticleImpactZone zone;
        }

        private const float MAX_DISTANCE = 10f;

        private readonly RaycastHit[] hits = new RaycastHit[32];

        // Colliders under ignoreHierarchy (the pouring item) and the zone ignoreZone (its own) don't stop the
        // fluid; nor do triggers that are not impact zones. Either may be null.
        public void DispensingFluidQuantity(Vector3 origin, Vector3 direction, Transform ignoreHierarchy, ParticleImpactZone ignoreZone, ref FluidParticleEmitCollisionInfo info)
        {
            info.distanceToHit = MAX_DISTANCE;
            info.zone = null;
            int count = Physics.RaycastNonAlloc(new Ray(origin, direction), hits, MAX_DISTANCE, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide);
            for (int i = 0; i < count; i++)
            {
                Collider hitCollider = hits[i].collider;
                if (hits[i].distance >= info.distanceToHit || (ignoreHierarchy != null && hitCollider.transform.IsChildOf(ignoreHierarchy)))
                {
                    continue;
                }
                ParticleImpactZone zone = hitCollider.GetComponent<ParticleImpactZone>();
                if ((zone == null && hitCollider.isTrigger) || (zone != null && zone == ignoreZone))
                {
                    continue;
                }
                info.distanceToHit = hits[i].distance;
                info.zone = zone;
            }
        }

        // Time for a particle to fall height under gravity (a positive acceleration) when it starts with the
        // vertical speed initialSpeed (negative when moving down).
        public static float GetTimeToParticleImpact(float height, float gravity, float initialSpeed)
        {
            float downSpeed = -initialSpeed;
            if (gravity <= 0f)
            {
                return downSpeed > 0f ? height / downSpeed : float.PositiveInfinity;
            }
            // height = downSpeed * t + gravity * t^2 / 2
            return (-downSpeed + Mathf.Sqrt(downSpeed * downSpeed + 2f * gravity * height)) / gravity;
        }
    }
}
