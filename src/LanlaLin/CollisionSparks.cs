/*
 * Emits spark particles at contact points once a collision's relative speed reaches minForce. This
 * happens on first contact and again on every physics step the contact lasts. Only contacts on one
 * of allowedColliders whose normal points against the impact direction emit. Sparks fly along that
 * direction reflected about the normal, with speed and count scaled by impact speed.
 */
using UnityEngine;

namespace LanlaLin
{
    public class CollisionSparks : MonoBehaviour
    {
        [SerializeField] private ParticleSystem particles;
        [SerializeField] private Collider[] allowedColliders;
        [SerializeField] private float minVelocity = 1f, maxVelocity = 3.5f;
        [SerializeField] private int minEmitCount = 15, maxEmitCount = 40;
        [SerializeField] private float minForce = 3f;

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.relativeVelocity.magnitude < minForce)
                return;

            ContactPoint[] contacts = collision.contacts;
            int l = contacts.Length;

            // The factor is speed / 10, clamped to 0.1..1. At 5 m/s it is 0.5, giving a spark
            // speed of 2.25 and (int)27.5 = 27 particles. Below minForce (default 3) nothing
            // emits.
            float forceFactor = Mathf.Clamp(collision.relativeVelocity.magnitude / 10, 0.1f, 1);
            for (int i = 0; i < l; i++)
            {
                if (System.Array.IndexOf(allowedColliders, contacts[i].thisCollider) > -1)
                {
                    Vector3 dir = -collision.relativeVelocity.normalized;
                    // Skips contacts whose normal does not point against dir, since a reflection
                    // there would not bounce away from the surface.
                    if (Vector3.Dot(contacts[i].normal, dir) < 0)
                    {
                        Vector3 bounceDir = Vector3.Reflect(dir, contacts[i].normal);

                        var emitParams = new ParticleSystem.EmitParams();
                        emitParams.position = contacts[i].point;
                        emitParams.velocity = bounceDir * Mathf.Lerp(minVelocity, maxVelocity, forceFactor);
                        emitParams.startSize = 0.02f;
                        emitParams.startLifetime = 0.8f;
                        emitParams.rotation = 0;

                        int emitCount = (int)Mathf.Lerp(minEmitCount, maxEmitCount, forceFactor);

                        particles.Emit(emitParams, emitCount);
                        // Editor debug lines that last one second: red along the incoming
                        // direction and yellow along the bounce.
                        Debug.DrawLine(contacts[i].point, contacts[i].point - dir * 0.3f, Color.red, 1);
                        Debug.DrawLine(contacts[i].point, contacts[i].point + bounceDir * 0.3f, Color.yellow, 1);
                    }
                }
            }
        }

        private void OnCollisionStay(Collision collision)
        {
            // Repeats on each step of a sustained contact, so scraping keeps sparking while it
            // stays above minForce.
            OnCollisionEnter(collision);
        }
    }
}
