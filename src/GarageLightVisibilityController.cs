/*
 * Decides whether the garage light is on. It is on while the player stands in any listed garage
 * zone. Outside those zones it is off when the garage portal is closed and otherwise follows
 * whether the portal can see its other side. The rule is evaluated again on each teleport and on
 * each change of the portal's see-through or closed state.
 */
using LanlaLin;
using LanlaLin.Portals;
using LanlaLin.Teleportation;
using UnityEngine;

public class GarageLightVisibilityController : MonoBehaviour
{
    private void OnEnable()
    {
        GlobalStorage.Instance.TeleportationController.OnTeleport += this.TeleportationController_OnTeleport;
        // The portal is looked up once per enable. If the lookup fails, no portal events are
        // subscribed.
        this.garagePortal = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(this.garagePortalData);
        if (this.garagePortal != null)
        {
            this.garagePortal.OnCanSeeOtherSideStateChanged += this.GaragePortal_OnCanSeeOtherSideStateChanged;
            this.garagePortal.OnClosed += this.GaragePortal_OnClosed;
        }
    }

    private void OnDisable()
    {
        // Uses no_instantiate_instance so that unsubscribing never creates a new GlobalStorage,
        // which Instance does when none exists.
        if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null)
        {
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= this.TeleportationController_OnTeleport;
        }
        if (this.garagePortal != null)
        {
            this.garagePortal.OnCanSeeOtherSideStateChanged -= this.GaragePortal_OnCanSeeOtherSideStateChanged;
            this.garagePortal.OnClosed -= this.GaragePortal_OnClosed;
        }
    }

    private void TeleportationController_OnTeleport(TeleportZone to, TeleportZone from)
    {
        this.UpdateLightVisibility();
    }

    private void GaragePortal_OnCanSeeOtherSideStateChanged(SwirlyPortalEntranceController portal, bool canSeeOtherSide)
    {
        this.UpdateLightVisibility();
    }

    private void GaragePortal_OnClosed(PortalEntranceController portalEntrance)
    {
        this.UpdateLightVisibility();
    }

    private void UpdateLightVisibility()
    {
        for (int i = 0; i < this.garageZoneDatas.Length; i++)
        {
            // Any match between the current zone and a listed garage zone turns the light on and
            // ends the check.
            if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null && GlobalStorage.no_instantiate_instance.TeleportationController.CurrentZone.UniqueObjectData == this.garageZoneDatas[i])
            {
                this.garageLight.enabled = true;
                return;
            }
        }
        if (this.garagePortal.State == PortalEntranceState.Closed)
        {
            this.garageLight.enabled = false;
            return;
        }
        // An open portal lights the garage only while its other side is visible.
        this.garageLight.enabled = this.garagePortal.CanSeeOtherSide;
    }

    [SerializeField]
    private Light garageLight;

    [SerializeField]
    private UniqueObjectData[] garageZoneDatas;

    [SerializeField]
    private UniqueObjectData garagePortalData;

    private SwirlyPortalEntranceController garagePortal;
}
