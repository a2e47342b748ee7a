using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;


public class BrainControlledModule_RickCinematicEvent : BrainControlledModule 
{
    [SerializeField]
    private RicksLaserPistolController laserPistol; [SerializeField]
    private RicksLaserPistolController laserPistolLeft;

    [SerializeField]
    private PortalGunController portalGun; [SerializeField]
    private PortalGunController portalGunLeft;
    
    [SerializeField]
    private AimSystem dramaticGunAimSystem = null;
    
    [SerializeField]
    private RagdollHurtController ragdoll = null;

    [SerializeField]
    private RickAnimationEventController rickAnimationEvents = null;

    [SerializeField]
    private UniqueObjectData whiteboardData = default(UniqueObjectData);

    [SerializeField]
    private GameObject megaseed;
    [SerializeField]
    private AttachablePoint megaseedAttach = null;

    [SerializeField]
    private GameObject RickKillGun;

    [SerializeField]
    private GameObject ThrownRickGun;
    
    [SerializeField]
    private HighFiveController highFiverController = null;

    [SerializeField]
    private AimSystem wristAim = null;

    /// <summary>
    /// Turns off Rick's Laser Pistol.
    /// </summary>
    public void PutAwayGun(BrainEffectInstance requestingEffect)
    {
        // Both the right-hand and left-hand pistols are hidden, because either may be the one in
        // use.
        laserPistol.gameObject.SetActive(false);
        laserPistolLeft.gameObject.SetActive(false);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Enables or disables Rick's ability to high five.
    /// </summary>
    public void HighFiverToggle(BrainEffectInstance requestingEffect, bool state)
    {
        highFiverController.CanHighFive = state;
        Complete(requestingEffect);
    }

    /// <summary>
    /// Turns off Rick's Portal Gun.
    /// </summary>
    public void PutAwayPortalGun(BrainEffectInstance requestingEffect)
    {
        portalGun.gameObject.SetActive(false);
        portalGunLeft.gameObject.SetActive(false);
        Complete(requestingEffect);
    }
	
	/// <summary>
	/// Turns on/off the MegaSeed submission artifact.
	/// </summary>
    public void ToggleMegaSeed(BrainEffectInstance requestingEffect, bool state)
    {
        // The attached item is detached only when exactly one item is attached. It is released
        // before the seed is shown or hidden.
        if(megaseedAttach.AttachedItems != null && megaseedAttach.AttachedItems.Count == 1)
        {
            megaseedAttach.AttachedItems[0].Detach(false, false);
        }

        megaseed.gameObject.SetActive(state);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Turns on/off the rick kill gun Part.
    /// </summary>
    public void ToggleRickGun(BrainEffectInstance requestingEffect, bool state)
    {
        RickKillGun.gameObject.SetActive(state);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Drop the Rick Kill Gun when he gets jumpscared
    /// </summary>
    public void DropRickGun(BrainEffectInstance requestingEffect)
    {
        // A thrown copy is spawned at the held gun's pose. It is pushed forward by 700 and up by
        // 450 along its own axes, using the default per-frame force, and then the held gun is
        // hidden.
        GameObject god = (GameObject)Object.Instantiate(ThrownRickGun, RickKillGun.transform.position, RickKillGun.transform.rotation);
        god.GetComponent<Rigidbody>().AddForce((god.transform.forward * 700) + (Vector3.up * 450));

        RickKillGun.gameObject.SetActive(false);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Drop the MegaSeed when he gets jumpscared
    /// </summary>
    public void DropMegaSeed(BrainEffectInstance requestingEffect)
    {
        if (megaseed.gameObject.GetComponentInChildren<AttachablePoint>().HasContents)
        {
            // The item reference is taken before Detach. Cross(up, forward) is the item's right
            // axis, so it is pushed up 100 and sideways 100.
            GameObject god = megaseed.gameObject.GetComponentInChildren<AttachablePoint>().AttachedItems[0].gameObject;
            megaseed.gameObject.GetComponentInChildren<AttachablePoint>().AttachedItems[0].Detach(false, false);
            god.GetComponent<Rigidbody>().AddForce((Vector3.up * 100) + (Vector3.Cross(god.transform.up, god.transform.forward) * 100));
        }

        megaseed.gameObject.SetActive(false);
        Complete(requestingEffect);
    }

	/// <summary>
    /// Sets the gun to point dramatically at the player, when true. If false it removes the dramatic aim system from the gun.
	/// </summary>
    public void AimGunDramaticallyAtPlayer(BrainEffectInstance requestingEffect, bool state)
    {
        // Passing null clears the target, which is how false turns the dramatic aim off.
        dramaticGunAimSystem.SetTarget(state ? LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform : null);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Drops the laundry basket if it's still in his hands. Really only used in the funeral scene.
    /// </summary>
    public void DropBasketJustInCase(BrainEffectInstance requestingEffect)
    {
        // The guard means the basket is only dropped while it is actually held. The effect
        // completes either way.
        if (rickAnimationEvents.HoldingLaundry)
        {
            rickAnimationEvents.DropBasket();
        }

        Complete(requestingEffect);
    }

    /// <summary>
    /// Sets Rick's wrist aim system to point at the player's head, when true. If false it clears the target.
    /// </summary>
    public void AimWithWrist(BrainEffectInstance requestingEffect, bool state)
    {
        wristAim.SetTarget(state ? LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform : null);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Sets the gun to point dramatically at the white board, when true. If false it removes the dramatic aim system from the gun.
    /// </summary>
    public void AimGunDramaticallyAtWhiteboard(BrainEffectInstance requestingEffect, bool state)
    {
        // The whiteboard is looked up on every call, so it must be registered with the unique
        // object manager while this runs.
        dramaticGunAimSystem.SetTarget(state ? UniqueObjectManager.Instance.GetObjectByUniqueObjectData(whiteboardData).transform : null);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Toggles Rick's mortality, but that's probably less important than the check of whether or not you can die in the estuary scene.
    /// </summary>
    public void ToggleMortality(BrainEffectInstance requestingEffect, bool state)
    {
        ragdoll.CanDie = state;
        Complete(requestingEffect);
    }

    /// <summary>
    /// Changes Rick's handedness. Should be false for Rick's kitchen and true for Rick's office.
    /// </summary>
    public void ChangeHandedness(BrainEffectInstance requestingEffect, bool useRightHand)
    {
        rickAnimationEvents.RightHanded = useRightHand;
        Complete(requestingEffect);
    }

    /// <summary>
    /// Kills buttmouth: disables it and raises a KILLED event for it.
    /// </summary>
    public void GrabAndKillButtmouth(BrainEffectInstance requestingEffect, WorldItemData buttmouthData, UniqueObjectData buttmouthUniqueObject)
    {
        // The object is hidden before the KILLED event is raised, so listeners see it already
        // gone.
        UniqueObjectManager.Instance.GetObjectByUniqueObjectData(buttmouthUniqueObject).gameObject.SetActive(false);
        WorldEventsManager.Instance.EventOccurredSingleItem(buttmouthData, "KILLED");
        Complete(requestingEffect);
    }
}
