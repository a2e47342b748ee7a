using UnityEngine;

/// <summary>
/// <see cref="SpacePetController"/>s move towards these objects
/// </summary>
///<remarks>
/// Pets prefer to go to a <see cref="SpacePetPointOfInterest"/>
/// that isn't in the same room as the player.
///</remarks>
public class SpacePetPointOfInterest : MonoBehaviour
{
    static Color color = new Color(1f, 0.0f, 1f, 0.75f);

    /// <summary>
    /// A point of interest with no environment in its scene is never registered.
    /// </summary>
    void Start()
    {
        SpacePetEnvironment env = SpacePetManager.Instance.FindEnvironmentInSameScene(transform);

        if(env != null)
        {
            env.RegisterPointOfInterest(this);
        }
    }

    void OnDestroy()
    {
        // Uses the non-creating accessor, so destruction at shutdown does not bring a manager
        // back.
        if(SpacePetManager._instanceNoCreate != null)
        {
            SpacePetEnvironment env = SpacePetManager._instanceNoCreate
                .FindEnvironmentInSameScene(transform);

            if(env != null)
            {
                env.UnregisterPointOfInterest(this);
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        // Draws a sphere inside the POI

        Gizmos.color = color;
        Gizmos.DrawSphere(transform.position, 0.06f);
    }
}
