using System;
using System.Collections.Generic;
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // A physical push button: its rigidbody is the cap, held on a spring along pushDirection. A hand or item
    // collider pressing into the cap drives it in as deep as it reaches; past pushedAt of the travel the button
    // is pushed (once, until the cap has come back up halfway). A kinematic cap is frozen, a disabled button
    // neither moves nor fires.
    [RequireComponent(typeof(Rigidbody))]
    public class PushableButton : MonoBehaviour
    {
        public AudioClip soundWhenPushed;

        // In the parent's space.
        [SerializeField]
        private Vector3 pushDirection = Vector3.down;
        [SerializeField]
        private float travel = 0.01f;
        [SerializeField]
        private float pushedAt = 0.8f;
        // How fast the spring brings the cap back, per second.
        [SerializeField]
        private float returnSpeed = 0.1f;

        private readonly List<Collider> pressers = new List<Collider>();
        private Rigidbody body;
        private Collider cap;
        private Vector3 restLocalPosition;
        private float depth;
        private bool isDown;

        public event Action<PushableButton> OnButtonPushed;

        public Rigidbody Rigidbody
        {
            get { return body != null ? body : (body = GetComponent<Rigidbody>()); }
        }

        private void Awake()
        {
            restLocalPosition = transform.localPosition;
            cap = GetComponentInChildren<Collider>();
            // The spring holds the cap up.
            Rigidbody.useGravity = false;
        }

        private void FixedUpdate()
        {
            if (Rigidbody.isKinematic)
            {
                return;
            }
            pressers.RemoveAll(presser => presser == null || !presser.enabled || !presser.gameObject.activeInHierarchy);
            float reach = 0f;
            for (int i = 0; i < pressers.Count; i++)
            {
                reach = Mathf.Max(reach, Reach(pressers[i]));
            }
            float target = Mathf.Clamp(reach, 0f, travel);
            depth = target >= depth ? target : Mathf.Max(target, depth - returnSpeed * Time.fixedDeltaTime);
            transform.localPosition = restLocalPosition + pushDirection.normalized * depth;
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;

            if (!isDown && depth >= travel * pushedAt)
            {
                isDown = true;
                Pushed();
            }
            else if (isDown && depth <= travel * pushedAt * 0.5f)
            {
                isDown = false;
            }
        }

        private void Pushed()
        {
            if (soundWhenPushed != null)
            {
                AudioManager.Instance.Play(soundWhenPushed, transform);
            }
            if (OnButtonPushed != null)
            {
                OnButtonPushed(this);
            }
        }

        // How far, in travel units, the presser's box reaches past the face the cap has at rest.
        private float Reach(Collider presser)
        {
            if (cap == null)
            {
                return 0f;
            }
            Vector3 step = transform.parent != null ? transform.parent.TransformVector(pushDirection.normalized) : pushDirection.normalized;
            float scale = step.magnitude;
            Vector3 direction = step / scale;
            Bounds capBox = cap.bounds;
            Bounds presserBox = presser.bounds;
            float restFace = Vector3.Dot(capBox.center, direction) - Extent(capBox, direction) - depth * scale;
            float presserFront = Vector3.Dot(presserBox.center, direction) + Extent(presserBox, direction);
            return (presserFront - restFace) / scale;
        }

        private static float Extent(Bounds box, Vector3 direction)
        {
            return Mathf.Abs(direction.x) * box.extents.x + Mathf.Abs(direction.y) * box.extents.y + Mathf.Abs(direction.z) * box.extents.z;
        }

        private void OnCollisionEnter(Collision collision)
        {
            AddPresser(collision.collider);
        }

        private void OnCollisionExit(Collision collision)
        {
            pressers.Remove(collision.collider);
        }

        private void OnTriggerEnter(Collider other)
        {
            AddPresser(other);
        }

        private void OnTriggerExit(Collider other)
        {
            pressers.Remove(other);
        }

        // Only other bodies press it, not the housing it sits in.
        private void AddPresser(Collider other)
        {
            Rigidbody otherBody = other.attachedRigidbody;
            if (otherBody != null && otherBody != Rigidbody && !transform.IsChildOf(otherBody.transform) && !pressers.Contains(other))
            {
                pressers.Add(other);
            }
        }
    }
}
