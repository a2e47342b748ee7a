using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_ShrinkMachine : BrainControlledModule 
{
    [SerializeField]
    private ShrinkMachineController shrinkMachineController = null;
    
    [SerializeField]
    private UniqueObjectData shrinkZoneData = null;

    [SerializeField]
    private UniqueObjectData restoreZoneData = null;

	/// <summary>
	/// If the player is shrunk, force them to exit the shrink zone.
	/// </summary>
    public void TeleportOutIfShrunk(BrainEffectInstance requestingEffect)
    {
        LanlaLin.Teleportation.TeleportZone shrinkTeleportZone = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<LanlaLin.Teleportation.TeleportZone>(shrinkZoneData);

        // The player counts as shrunk only while their current teleport zone is the shrink zone.
        // If they are not shrunk, nothing happens and the effect still completes.
        if (GlobalStorage.Instance.TeleportationController.CurrentZone == shrinkTeleportZone)
        {
            LanlaLin.Teleportation.TeleportZone teleportZone = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<LanlaLin.Teleportation.TeleportZone>(restoreZoneData);
            GlobalStorage.Instance.TeleportationController.Teleport(teleportZone, false, true, true, false);
            // FORCETELEPORT is raised only when a forced teleport actually happened.
            WorldEventsManager.Instance.EventOccurredNoItem("FORCETELEPORT");
        }

        Complete(requestingEffect);
    }

	/// <summary>
	/// Block any player shrinking, regardless of grab status.
	/// </summary>
    public void TurnOffTeleporting(BrainEffectInstance requestingEffect)
    {
        shrinkMachineController.SetShrinkEnabled(false);
        Complete(requestingEffect);
    }

	/// <summary>
	/// Allow player shrinking; but presumably only if they are in the grab point.
	/// </summary>
    public void TurnOnTeleporting(BrainEffectInstance requestingEffect)
    {
        shrinkMachineController.SetShrinkEnabled(true);
        Complete(requestingEffect);
    }
}
