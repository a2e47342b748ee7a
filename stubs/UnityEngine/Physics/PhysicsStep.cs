// Stand-in for the engine's physics step: integrates rigidbodies, then sends trigger and collision messages for overlapping collider bounds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        class Touch
        {
            public Collider a;
            public Collider b;
            public Rigidbody bodyA;
            public Rigidbody bodyB;
            public Bounds boundsA;
            public Bounds boundsB;
            public bool trigger;
        }

        static Dictionary<long, Touch> touches = new Dictionary<long, Touch>();

        static partial void PhysicsStep(float deltaTime)
        {
            List<Rigidbody> bodies = new List<Rigidbody>();
            HashSet<long> jointed = new HashSet<long>();
            foreach (GameObject go in LiveGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    Joint joint = c as Joint;
                    if (c is ConstantForce && ((ConstantForce)c).enabled)
                    {
                        ((ConstantForce)c).Apply();
                    }
                    else if (c is Rigidbody)
                    {
                        bodies.Add((Rigidbody)c);
                    }
                    else if (joint != null && !joint.enableCollision && joint.connectedBody != null && go.GetComponent<Rigidbody>() != null)
                    {
                        jointed.Add(Physics.PairKey(go.GetComponent<Rigidbody>(), joint.connectedBody));
                    }
                }
            }
            foreach (Rigidbody body in bodies)
            {
                // Bodies move with no contact resolution, so overlapping colliders pass through
                // each other instead of being pushed apart as in Unity.
                body.Step(deltaTime, Physics.gravity);
            }

            // Sweep and prune along X over the colliders' world boxes.
            List<Collider> colliders = new List<Collider>();
            List<Rigidbody> owners = new List<Rigidbody>();
            List<Bounds> boxes = new List<Bounds>();
            foreach (Collider collider in Physics.ActiveColliders())
            {
                Rigidbody owner = collider.attachedRigidbody;
                if (owner == null || owner.detectCollisions)
                {
                    colliders.Add(collider);
                    owners.Add(owner);
                    boxes.Add(collider.bounds);
                }
            }
            int[] order = Enumerable.Range(0, colliders.Count).OrderBy(i => boxes[i].min.x).ToArray();
            Dictionary<long, Touch> current = new Dictionary<long, Touch>();
            for (int p = 0; p < order.Length; p++)
            {
                int i = order[p];
                for (int q = p + 1; q < order.Length && boxes[order[q]].min.x <= boxes[i].max.x; q++)
                {
                    int j = order[q];
                    // A pair touches when their world bounds boxes intersect, unlike Unity, which
                    // tests the real shapes, so two spheres whose boxes overlap only at the
                    // corners are reported as touching.
                    Touch touch = boxes[i].Intersects(boxes[j]) ? MakeTouch(colliders[i], colliders[j], owners[i], owners[j], jointed) : null;
                    if (touch != null)
                    {
                        touch.boundsA = boxes[i];
                        touch.boundsB = boxes[j];
                        current[Physics.PairKey(touch.a, touch.b)] = touch;
                    }
                }
            }

            List<KeyValuePair<Touch, string>> events = new List<KeyValuePair<Touch, string>>();
            foreach (KeyValuePair<long, Touch> pair in touches)
            {
                Touch now;
                if (!current.TryGetValue(pair.Key, out now) || now.trigger != pair.Value.trigger)
                {
                    events.Add(new KeyValuePair<Touch, string>(pair.Value, "Exit"));
                }
            }
            foreach (KeyValuePair<long, Touch> pair in current)
            {
                Touch before;
                if (!touches.TryGetValue(pair.Key, out before) || before.trigger != pair.Value.trigger)
                {
                    events.Add(new KeyValuePair<Touch, string>(pair.Value, "Enter"));
                }
                else if (IsAwake(pair.Value.bodyA) || IsAwake(pair.Value.bodyB))
                {
                    events.Add(new KeyValuePair<Touch, string>(pair.Value, "Stay"));
                }
            }
            touches = current;
            foreach (KeyValuePair<Touch, string> e in events)
            {
                SendTouch(e.Key, e.Value);
            }
        }

        static partial void ResetHooks()
        {
            touches.Clear();
            Physics.ResetState();
        }

        // The engine's rules: triggers need a rigidbody on one side, collisions a non-kinematic one;
        // colliders of one rigidbody, ignored pairs and layers, and bodies joined without enableCollision never touch.
        static Touch MakeTouch(Collider a, Collider b, Rigidbody bodyA, Rigidbody bodyB, HashSet<long> jointed)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            if ((bodyA != null && bodyA == bodyB) || Physics.Ignores(a, b))
            {
                return null;
            }
            if (trigger ? bodyA == null && bodyB == null : !IsDynamic(bodyA) && !IsDynamic(bodyB))
            {
                return null;
            }
            if (!trigger && bodyA != null && bodyB != null && jointed.Contains(Physics.PairKey(bodyA, bodyB)))
            {
                return null;
            }
            return new Touch { a = a, b = b, bodyA = bodyA, bodyB = bodyB, trigger = trigger };
        }

        static bool IsDynamic(Rigidbody body)
        {
            return body != null && !body.isKinematic;
        }

        static bool IsAwake(Rigidbody body)
        {
            return body != null && !body.IsSleeping();
        }

        static void SendTouch(Touch touch, string phase)
        {
            if (touch.trigger)
            {
                SendToSide(touch.a, touch.bodyA, "OnTrigger" + phase, touch.b);
                SendToSide(touch.b, touch.bodyB, "OnTrigger" + phase, touch.a);
            }
            else
            {
                SendToSide(touch.a, touch.bodyA, "OnCollision" + phase, MakeCollision(touch, true, phase == "Exit"));
                SendToSide(touch.b, touch.bodyB, "OnCollision" + phase, MakeCollision(touch, false, phase == "Exit"));
            }
        }

        static void SendToSide(Collider self, Rigidbody body, string message, object value)
        {
            SendEngineMessage(self.gameObject, message, value);
            if (body != null && body.gameObject != self.gameObject)
            {
                SendEngineMessage(body.gameObject, message, value);
            }
        }

        // One contact at the middle of the boxes' overlap, its normal along the shallowest axis from the other side to this one.
        static Collision MakeCollision(Touch touch, bool forA, bool exit)
        {
            Collider self = forA ? touch.a : touch.b, other = forA ? touch.b : touch.a;
            Rigidbody selfBody = forA ? touch.bodyA : touch.bodyB, otherBody = forA ? touch.bodyB : touch.bodyA;
            ContactPoint[] points = new ContactPoint[0];
            if (!exit)
            {
                Bounds mine = forA ? touch.boundsA : touch.boundsB, theirs = forA ? touch.boundsB : touch.boundsA;
                Vector3 lo = Vector3.Max(mine.min, theirs.min), hi = Vector3.Min(mine.max, theirs.max);
                Vector3 depth = hi - lo;
                int axis = depth.x <= depth.y && depth.x <= depth.z ? 0 : depth.y <= depth.z ? 1 : 2;
                Vector3 normal = Vector3.zero;
                normal[axis] = mine.center[axis] >= theirs.center[axis] ? 1f : -1f;
                points = new[] { new ContactPoint { m_Point = (lo + hi) * 0.5f, m_Normal = normal, m_ThisCollider = self, m_OtherCollider = other } };
            }
            Vector3 relative = (otherBody != null ? otherBody.velocity : Vector3.zero) - (selfBody != null ? selfBody.velocity : Vector3.zero);
            return new Collision { otherCollider = other, otherBody = otherBody, relative = relative, contactPoints = points };
        }
    }
}
