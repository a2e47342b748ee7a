using UnityEngine;
using LanlaLin;

/// <summary>
/// <see cref="SpacePetController"/>s respond to these.
/// </summary>
///<remarks>
/// <see cref="SpacePetController"/>s detect this when it's
/// in a <see cref="SpacePetEnvironment"/> and uses it
/// to tell it its next course of action. When the pet sucker
/// tips get too close to the stimulus, it interacts with it.
/// The pet can be hit, shake, fetched, flirted, fed, etc.
///</remarks>
public class SpacePetStimulus : MonoBehaviour
{
    /// <summary>
    /// <para>
    /// Determines the likeliness that a pet will run
    /// towards or away from this stimulus
    /// </para>
    /// </summary>
    public SpacePetAttitude PetAttitude
    {
        get { return petAttitude; }
        set { petAttitude = value; }
    }

    /// <summary>
    /// <para>
    /// Determines if this stimulus is grabbed or not by a pet
    /// </para>
    /// </summary>
    public bool IsGrabbedByPet
    {
        get
        {
            return grabbingPet != null;
        }
    }

    /// <summary>
    /// <para>
    /// Determines if this stimulus is grabbed or not by a player
    /// </para>
    /// </summary>
    public bool IsGrabbedByPlayer
    {
        get
        {
            // Requires a PickupableItem on the same object; Awake looks it up only there.
            return pickupable.IsCurrInHand;
        }
    }

    /// <summary>
    /// <para>
    /// Returns the <see cref="SpacePetController"/> that is grabbing this stimulus.
    /// </para>
    /// </summary>
    /// <remarks>
    /// <para> 
    /// If <see cref="IsGrabbedByPet"/> is false, <see cref="GrabbingPet"/> will return null.
    /// </para>
    /// </remarks>
    public SpacePetController GrabbingPet
    {
        get { return grabbingPet; }
    }

    /// <summary>
    /// <para>
    /// Determines if the <see cref="SpacePetStimulus"/> has a loud
    /// rattling noise attached to it.
    /// </para>
    /// </summary>
    public bool HasLoudPing
    {
        get
        {
            return hasLoudPing;
        }
    }

    /// <summary>
    /// Returns the <see cref="PickupableItem"/> attached to the <see cref="SpacePetStimulus"/>.
    /// </summary>
    public PickupableItem Pickupable
    {
        get { return pickupable; }
    }

    [SerializeField]
    private SpacePetAttitude petAttitude;

    [SerializeField]
    private ShakingController shakingController;

    private AttachableItem petAttachable;
    private PickupableItem pickupable;

    private SpacePetController grabbingPet;

    [SerializeField]
    private bool hasLoudPing;

    /// <summary>
    /// Components are fetched here because OnEnable, which subscribes to them, runs after Awake.
    /// </summary>
    void Awake()
    {
        petAttachable = GetComponent<AttachableItem>();
        pickupable = GetComponent<PickupableItem>();
    }

    /// <summary>
    /// Subscriptions are paired with OnDisable, so a disabled stimulus reacts to no shake, attach
    /// or detach.
    /// </summary>
    void OnEnable()
    {
        if(shakingController != null)
        {
            shakingController.OnShake += ShakingController_OnShake;
        }

        if(petAttachable != null)
        {
            petAttachable.OnAttach += PetAttachable_OnAttach;
            petAttachable.OnDetach += PetAttachable_OnDetach;
        }
    }

    void OnDisable()
    {
        if(shakingController != null)
        {
            shakingController.OnShake -= ShakingController_OnShake;
        }

        if(petAttachable != null)
        {
            petAttachable.OnAttach -= PetAttachable_OnAttach;
            petAttachable.OnDetach -= PetAttachable_OnDetach;
        }
    }

    /// <summary>
    /// Expects at least one registered environment, since the nearest-environment lookup returns
    /// null when there is none.
    /// </summary>
    public void Ping()
    {        
        var env = SpacePetManager.Instance.FindNearestEnvironment(transform.position);

        env.PingPets(this);
    }

    private void PetAttachable_OnAttach(AttachableItem item, AttachablePoint point)
    {
        // The grabbing pet is searched among the attached item's parents. If none is found it
        // stays null and IsGrabbedByPet stays false.
        grabbingPet = item.GetComponentInParent<SpacePetController>();
    }

    private void PetAttachable_OnDetach(AttachableItem item, AttachablePoint point)
    {
        // Any detach clears the grabber, whatever point it came from.
        grabbingPet = null;
    }

    /// <summary>
    /// A shake alerts the pets of the environment nearest this stimulus.
    /// </summary>
    private void ShakingController_OnShake()
    {
        Ping();
    }
}
