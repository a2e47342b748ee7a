using UnityEngine;

/// <summary>
/// Stores data for a loose point of interest a Space Pet can wander towards. Used when the Pet doesn't have a more specific intention.
/// </summary>
public class SpacePetHoverNode {
    /// <summary>
    /// Position that a pet will float towards. Acts like a waypoint when pets are wandering.
    /// </summary>
    public Transform HoverTarget;

    /// <summary>
    /// Position that a pet will look towards at the HoverTarget.
    /// </summary>
    public Transform LookTarget;

    /// <summary>
    /// LookTarget stays null with this constructor.
    /// </summary>
    public SpacePetHoverNode(Transform hoverTarget) {
        HoverTarget = hoverTarget;
    }

    public SpacePetHoverNode(Transform hoverTarget, Transform lookTarget) {
        HoverTarget = hoverTarget;
        LookTarget = lookTarget;
    }
}
