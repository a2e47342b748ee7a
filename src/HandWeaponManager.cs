/*
 * Swaps the hand model for the weapon model while the visor item sits on the head's glasses attach
 * point, and swaps it back when the visor is detached. A death subscribes a one-shot teleport
 * handler; the next teleport detaches the glasses item and restores the hand. Start waits frame by
 * frame for the death and teleportation controllers before subscribing to death.
 */
using System.Collections;
using LanlaLin;
using LanlaLin.Teleportation;
using UnityEngine;

/// <summary>Switches the hand between its normal model and its weapon while the visor is worn.</summary>
public class HandWeaponManager : MonoBehaviour
{
    [SerializeField]
    GameObject handRoot;
    [SerializeField]
    GameObject handWeaponRoot;
    [SerializeField]
    Vector3 steamVRTouchOffset;
    [SerializeField]
    WorldItemData VisorData;
    [SerializeField]
    InteractionHandController handController;
    HeadDecoManager headDecoManager;
    DeathController deathController; // Delayed caching
    TeleportationController teleportationController; // Delayed caching

    private IEnumerator Start()
    {
        headDecoManager = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.GetComponent<HeadDecoManager>();

        // The rotation offset is applied only with SteamVR running on Rift hardware.
        if (this.handWeaponRoot != null && VRPlatform.GetCurrVRPlatformType() == VRPlatformTypes.SteamVR && VRPlatform.GetCurrVRPlatformHardwareType() == VRPlatformHardwareType.OculusRift)
            this.handWeaponRoot.transform.eulerAngles += this.steamVRTouchOffset;
        if (headDecoManager != null)
        {
            headDecoManager.GlassesAttachPoint.OnObjectWasAttached += this.GlassesAttachPoint_OnObjectWasAttached;
            headDecoManager.GlassesAttachPoint.OnObjectWasDetached += this.GlassesAttachPoint_OnObjectWasDetached;
        }

        // Begins with the normal hand shown and the weapon hidden.
        SetGunActive(false);

        // Delayed Caching
        while (deathController == null || teleportationController == null)
        {
            // Both are cached here so OnDestroy can unsubscribe even if the global instances
            // change later.
            deathController = DeathController.Instance;
            teleportationController = GlobalStorage.Instance.TeleportationController;
            yield return null;
        }

        deathController.OnDeath += Death;
    }

    private void OnDestroy()
    {
        if (headDecoManager != null)
        {
            headDecoManager.GlassesAttachPoint.OnObjectWasAttached -= this.GlassesAttachPoint_OnObjectWasAttached;
            headDecoManager.GlassesAttachPoint.OnObjectWasDetached -= this.GlassesAttachPoint_OnObjectWasDetached;
        }
        if (deathController != null)
            deathController.OnDeath -= Death;
        if (teleportationController != null)
            teleportationController.OnTeleport -= OnTeleport;
    }

    private void GlassesAttachPoint_OnObjectWasAttached(AttachablePoint point, AttachableItem item)
    {
        // Only the visor's item data counts; other glasses leave the hand model as it is.
        if (item.PickupableItem.InteractableItem.WorldItemData == VisorData)
            SetGunActive(true);
    }

    private void GlassesAttachPoint_OnObjectWasDetached(AttachablePoint point, AttachableItem item)
    {
        if (item.PickupableItem.InteractableItem.WorldItemData == VisorData)
            SetGunActive(false);
    }

    private void Death()
    {
        // Subscribed on death so that only the next teleport after a death runs OnTeleport.
        GlobalStorage.Instance.TeleportationController.OnTeleport += OnTeleport;
    }

    /// <summary>Detaches the gun when the player resets.</summary>
    private void OnTeleport(TeleportZone to, TeleportZone from)
    {
        // Unsubscribes first so the handler runs once per subscription.
        GlobalStorage.Instance.TeleportationController.OnTeleport -= OnTeleport;
        if (headDecoManager.GlassesAttachPoint.GetAttachedObject(0) != null)
            headDecoManager.GlassesAttachPoint.GetAttachedObject(0).Detach(false, false);
        SetGunActive(false);
    }

    private void SetGunActive(bool on)
    {
        // Anything held is released both before and after the swap, so neither model is left
        // holding an object.
        handController.TryRelease(true, true);
        handWeaponRoot.SetActive(on);
        handRoot.SetActive(!on);
        handController.TryRelease(true, true);
    }
}
