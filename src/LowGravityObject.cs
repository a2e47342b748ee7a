/*
 * Replaces engine gravity on this object with a custom acceleration vector. Awake turns off
 * built-in gravity on the starting Rigidbody, and FixedUpdate applies the vector each physics step
 * while the body exists and is not kinematic. An optional RigidbodyRemover on the same object
 * reports when a body is added or removed, and the handlers swap the cached reference.
 */
using LanlaLin;
using UnityEngine;

public class LowGravityObject : MonoBehaviour
{
    [SerializeField]
    private Vector3 gravity;

    private Rigidbody theRigidbody;

    private RigidbodyRemover remover;

    private void Awake()
    {
        remover = GetComponent<RigidbodyRemover>();
        theRigidbody = GetComponent<Rigidbody>();

        if(theRigidbody != null)
        {
            theRigidbody.useGravity = false;
        }
    }
    private void OnEnable()
    {
        if(remover != null)
        {
            remover.OnRigidbodyAdded += OnRigidbodyAdded;
            remover.OnRigidbodyRemoved += OnRigidbodyRemoved;
        }
    }

    private void OnDisable()
    {
        if (remover != null)
        {
            remover.OnRigidbodyAdded -= OnRigidbodyAdded;
            remover.OnRigidbodyRemoved -= OnRigidbodyRemoved;
        }
    }

    void FixedUpdate()
    {
        if (theRigidbody != null && theRigidbody.isKinematic == false)
        {
            // Acceleration mode already scales by the step, so the vector is passed as is.
            // Gravity (0,-10,0) gives 10 m/s² downward.
            theRigidbody.AddForce(gravity, ForceMode.Acceleration);
        }
    }

    private void OnRigidbodyAdded(RigidbodyRemover remover)
    {
        theRigidbody = remover.PrimaryRigidbody;
    }

    private void OnRigidbodyRemoved(RigidbodyRemover remover)
    {
        // With no body, FixedUpdate skips the force until one is added again.
        theRigidbody = null;
    }
}
