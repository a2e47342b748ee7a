using LanlaLin;
using LanlaLin.Portals;
using LanlaLin.Teleportation;
using UnityEngine;

// Token: 0x02000380 RID: 896
public class GarageLightVisibilityController : MonoBehaviour
{
    // Token: 0x06001B76 RID: 7030 RVA: 0x000AD3F1 File Offset: 0x000AB7F1
    private void OnEnable()
    {
        // Instance creates a GlobalStorage if none exists. OnDisable uses no_instantiate_instance
        // instead, so disabling during teardown never creates a new one.
        GlobalStorage.Instance.TeleportationController.OnTeleport += this.TeleportationController_OnTeleport;
        this.garagePortal = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(this.garagePortalData);
        // If no portal matches garagePortalData, the portal events are not subscribed.
        if (this.garagePortal != null)
        {
            this.garagePortal.OnCanSeeOtherSideStateChanged += this.GaragePortal_OnCanSeeOtherSideStateChanged;
            this.garagePortal.OnClosed += this.GaragePortal_OnClosed;
        }
    }

    // Token: 0x06001B77 RID: 7031 RVA: 0x000AD430 File Offset: 0x000AB830
    private void OnDisable()
    {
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

    // Token: 0x06001B78 RID: 7032 RVA: 0x000035C6 File Offset: 0x000017C6
    private void TeleportationController_OnTeleport(TeleportZone to, TeleportZone from)
    {
        this.UpdateLightVisibility();
    }

    // Token: 0x06001B79 RID: 7033 RVA: 0x000035C6 File Offset: 0x000017C6
    private void GaragePortal_OnCanSeeOtherSideStateChanged(SwirlyPortalEntranceController portal, bool canSeeOtherSide)
    {
        this.UpdateLightVisibility();
    }

    // Token: 0x06001B7A RID: 7034 RVA: 0x000035C6 File Offset: 0x000017C6
    private void GaragePortal_OnClosed(PortalEntranceController portalEntrance)
    {
        this.UpdateLightVisibility();
    }

    // Token: 0x06001B7B RID: 7035 RVA: 0x000AD49C File Offset: 0x000AB89C
    private void UpdateLightVisibility()
    {
        // The light is always on while the current teleport zone is one of garageZoneDatas.
        for (int i = 0; i < this.garageZoneDatas.Length; i++)
        {
            if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null && GlobalStorage.no_instantiate_instance.TeleportationController.CurrentZone.UniqueObjectData == this.garageZoneDatas[i])
            {
                this.garageLight.enabled = true;
                return;
            }
        }
        // Outside those zones, the light follows the portal: off when the portal is closed,
        // otherwise on only while the other side can be seen.
        if (this.garagePortal.State == PortalEntranceState.Closed)
        {
            this.garageLight.enabled = false;
            return;
        }
        this.garageLight.enabled = this.garagePortal.CanSeeOtherSide;
    }

    // Token: 0x0400197E RID: 6526
    [SerializeField]
    private Light garageLight;

    // Token: 0x0400197F RID: 6527
    [SerializeField]
    private UniqueObjectData[] garageZoneDatas;

    // Token: 0x04001980 RID: 6528
    [SerializeField]
    private UniqueObjectData garagePortalData;

    // Token: 0x04001981 RID: 6529
    private SwirlyPortalEntranceController garagePortal;
}
