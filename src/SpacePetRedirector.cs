using UnityEngine;

/// <summary>
/// Redirects space pet intelligence to a specific point a certain
/// distance away from itself in a box shape.
/// </summary>
/// <remarks>
/// "Redirection" is used by space pets to move a further distance
/// before checking their AI State. In areas such as long confined
/// hallways or in a elevator, pets can receive confusing instructions
/// from their constantly changing AI State. To solve this, we used
/// Redirectors to "track" a place for the pet to follow for a bit
/// before checking a new State. AI States are constantly
/// being updated; however, the added Redirector allows a pet to
/// add a Redirector in front of it, travel a bit, and then remove
/// a Redirector for a smoother more controlled change in movement.
/// </remarks> 
[ExecuteInEditMode]
[RequireComponent(typeof(BoxCollider))]
public class SpacePetRedirector : MonoBehaviour
{
    [SerializeField]
    private SpacePetRedirectorOffsetMode offsetMode;

    [SerializeField]
    private Vector3 redirectionOffset = new Vector3(0f, 0f, 0.5f);

    private BoxCollider col;
    
    private SpacePetEnvironment petEnvironment;

    private static Color triggerColor = new Color(1f, 0.5f, 0.0f, 0.25f);
    private static Color lineColor = new Color(1f, 0.5f, 0.0f, 1f);

    /// <summary>
    /// With ExecuteInEditMode this also runs in the editor, so the trigger setup is applied while
    /// editing.
    /// </summary>
    void Awake()
    {
        col = gameObject.GetComponent<BoxCollider>();

        if(col == null)
        {
            col = gameObject.AddComponent<BoxCollider>();
        }

        col.isTrigger = true;
        gameObject.layer = 19; // Pet Triggers

    }

    void Start()
    {
        // Start also runs in edit mode. The environment is looked up only in play, so in the
        // editor it stays null and the trigger handlers do nothing.
        if(Application.isPlaying)
        {
            // Get this space pet's environment

            petEnvironment = SpacePetManager.Instance.
                FindEnvironmentInSameScene(transform);
        }
    }

    /// <summary>
    /// <para>
    /// Returns the point that the <see cref="SpacePetController"/> should navigate towards.
    /// </para>
    /// </summary>
    public Vector3 GetRedirectedPoint(Vector3 petPosition)
    {
        // Scale is ignored in both modes. With offset (0,0,0.5) and an unrotated redirector at
        // (2,0,0), redirector mode always gives (2,0,0.5). In the other mode a pet at (1,0,1) gets
        // (1,0,1.5).
        if(offsetMode == SpacePetRedirectorOffsetMode.RelativeToRedirector)
        {
            return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one)
                .MultiplyPoint3x4(redirectionOffset);
        }
        else
        {
            return Matrix4x4.TRS(petPosition, transform.rotation, Vector3.one)
                .MultiplyPoint3x4(redirectionOffset);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        Gizmos.color = triggerColor;
        Gizmos.DrawCube(Vector3.zero, transform.localScale);

        Gizmos.color = lineColor;
        Gizmos.DrawWireCube(Vector3.zero, transform.localScale);

        Gizmos.DrawLine(Vector3.zero, redirectionOffset);
        Gizmos.DrawWireSphere(redirectionOffset, 0.04f);
    }

    /// <summary>
    /// Only non-trigger colliders with a rigidbody that carries a SpacePetController count. The
    /// redirector is added only for pets listed in this redirector's environment.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if(petEnvironment == null)
        {
            return;
        }

        if(other.isTrigger)
        {
            return;
        }

        Rigidbody rb = other.attachedRigidbody;
        if(rb == null)
        {
            return;
        }

        SpacePetController spacePetController = rb.GetComponent<SpacePetController>();
        if(spacePetController == null)
        {
            return;
        }

        var pets = petEnvironment.Pets;
        for(int i = 0; i < pets.Count; ++i)
        {
            if(pets[i] == spacePetController)
            {
                spacePetController.Intelligence.AddRedirector(this);
                break;
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if(petEnvironment == null)
        {
            return;
        }

        if(other.isTrigger)
        {
            return;
        }

        Rigidbody rb = other.attachedRigidbody;
        if(rb == null)
        {
            return;
        }

        SpacePetController spacePetController = rb.GetComponent<SpacePetController>();
        if(spacePetController == null)
        {
            return;
        }

        // Removal skips the environment check, so any pet leaving the box has this redirector
        // removed.
        spacePetController.Intelligence.RemoveRedirector(this);
    }
}
