/*
 * Callback types and enums for a space pet: its behaviour state, redirector offset mode, voice
 * triggers and voice states.
 */
using UnityEngine;
using LanlaLin.Portals;

/// <summary>
/// Receives the pet and two portal controllers, the in portal first.
/// </summary>
public delegate void SpacePetCrossedPortalEventHandler(SpacePetController pet, PortalEntranceController inPortal, PortalEntranceController outPortal);
/// <summary>
/// The new environment comes before the old one in the argument order.
/// </summary>
public delegate void SpacePetEnvironmentChangedEventHandler(SpacePetController pet, SpacePetEnvironment newEnvironment, SpacePetEnvironment oldEnvironment);
public enum SpacePetState {
    PouncingAtPlayer,
    Imprinting,
    Grabbed,
    Thrown,
    Idling,
    FollowingPath,
    Roaming,
    Sleeping,
    BeingPetted,
    WaitingForItem,
    ChasingItem,
    ReturningItem,
    Cheering
}

/// <summary>
/// Picks whether an offset is measured from the redirector or from the pet.
/// </summary>
public enum SpacePetRedirectorOffsetMode {
    RelativeToRedirector,
    RelativeToPet
}

public enum SpacePetVoiceTrigger {
    SuckerEngaged,
    SuckerDisengaged,
    Hit,
    Eat,
    Drink,
    Poop,
    HyperMode,
    Petted,
    Cheer,
    Death,
    Strain,
    DrunkCheer
}

/// <summary>
/// None is 0, so an unset voice state reads as None.
/// </summary>
public enum SpacePetVoiceState {
    None,
    Normal,
    Fetch,
    Drunk,
    Sleeping,
    Angry
}
