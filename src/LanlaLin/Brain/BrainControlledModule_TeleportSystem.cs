/*
 * Exposes teleport actions to brain effects: enabling or disabling a serialized set of teleport
 * zones, forcing the player to a zone found by unique object data, cancelling a teleport, and
 * toggling whether the player may teleport. Every method calls Complete at its end, so each effect
 * finishes within the same call even when the target is missing.
 */
using LanlaLin.Teleportation;
using UnityEngine;

namespace LanlaLin.Brain
{

    public class BrainControlledModule_TeleportSystem : BrainControlledModule
    {
        [SerializeField]
        private UniqueObjectData[] mainGarageTeleportZoneDatas;

        public void ToggleTeleporters(BrainEffectInstance requestingEffect, bool state)
        {
            // Zones are only toggled when a teleportation controller exists; the effect completes
            // either way.
            if (GlobalStorage.Instance.TeleportationController != null)
            {
                for (int i = 0; i < mainGarageTeleportZoneDatas.Length; i++)
                {
                    UniqueObjectManager.Instance.GetComponentByUniqueObjectData<TeleportZone>(mainGarageTeleportZoneDatas[i]).enabled = state;
                }
            }
            Complete(requestingEffect);
        }

        public void ForceTeleportPlayerTo(BrainEffectInstance requestingEffect, UniqueObjectData location)
        {
            UniqueObject targetObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(location);
            if (targetObject != null)
            {
                // Teleports to the TeleportZone component on the found object. This variant and
                // the NinjaMode one differ only in the first and third flags passed.
                GlobalStorage.Instance.TeleportationController.Teleport(targetObject.GetComponent<TeleportZone>(), false, true, true, false);
            }
            else
            {
                // A missing target is only logged; the player stays put and the effect still
                // completes.
                Debug.LogError("Object '" + location.UniqueName + "' couldn't be found, so it can't be teleported to");
            }
            Complete(requestingEffect);
        }


        public void ForceTeleportPlayerToNinjaMode(BrainEffectInstance requestingEffect, UniqueObjectData location)
        {
            UniqueObject targetObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(location);
            if (targetObject != null)
            {
                GlobalStorage.Instance.TeleportationController.Teleport(targetObject.GetComponent<TeleportZone>(), true, true, false, false);
            }
            else
            {
                Debug.LogError("Object '" + location.UniqueName + "' couldn't be found, so it can't be teleported to");
            }
            Complete(requestingEffect);
        }

        public void CancelPlayerTeleport(BrainEffectInstance requestingEffect)
        {
            GlobalStorage.Instance.TeleportationController.CancelTeleport();
            Complete(requestingEffect);
        }

        public void SetPlayerCanTeleport(BrainEffectInstance requestingEffect, bool canTeleport)
        {
            GlobalStorage.Instance.TeleportationController.CanTeleport = canTeleport;
            Complete(requestingEffect);
        }
    }
}
