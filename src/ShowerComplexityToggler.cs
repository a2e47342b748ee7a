/*
 * Switches the shower between a complex and a simple object set based on one portal, listening to
 * that portal only while the player is in a given teleport zone. Teleporting into the zone looks
 * up the portal by its unique data and subscribes to its open and close events; teleporting out of
 * the zone unsubscribes the same stored instance. An opened portal activates the simple set, and a
 * closed one the complex set.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Portals;
using LanlaLin.Teleportation;

public class ShowerComplexityToggler : MonoBehaviour
{
    [SerializeField]
    private UniqueObjectData portalData;
    [SerializeField]
    private UniqueObjectData zoneData;
    [SerializeField]
    private GameObject[] simpleShowerObjects;
    [SerializeField]
    private GameObject[] complexShowerObjects;

    SwirlyPortalEntranceController portal;

    void OnEnable()
    {
        GlobalStorage.Instance.TeleportationController.OnTeleport += TeleportationController_OnTeleport;
    }

    void OnDisable()
    {
        // When no_instantiate_instance is null, the handler is left unremoved.
        if (GlobalStorage.no_instantiate_instance != null)
        {
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= TeleportationController_OnTeleport;
        }

    }

    /// <summary>
    /// Both zones must be non-null; otherwise an error is logged and nothing changes.
    /// </summary>
    void TeleportationController_OnTeleport(TeleportZone to, TeleportZone from)
    {
        if (to != null && from != null)
        {
            // Entering is checked first, so a teleport where both zones match runs only this
            // branch and subscribes again without removing the earlier handlers.
            if (to.UniqueObjectData == zoneData)
            {
                // The found portal is kept in the field so the exit branch can unsubscribe the
                // same instance.
                portal = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(portalData);
                if (portal != null)
                {
                    portal.OnOpened += Portal_OnOpened;
                    portal.OnClosed += Portal_OnClosed;
                }
                else
                {
                    Debug.LogWarning("Portal in ShowerComplexityToggler portal reference was null this should not be the case");
                }
            }
            else if (from.UniqueObjectData == zoneData)
            {
                if (portal != null)
                {
                    portal.OnOpened -= Portal_OnOpened;
                    portal.OnClosed -= Portal_OnClosed;
                }
                else
                {
                    Debug.LogWarning("Portal in ShowerComplexityToggler portal reference was null this should not be the case");
                }
            }
        }
        else
        {
            Debug.LogError("TelportZone To or From are null this should never happen:" + to + "," + from);
        }
    }

    void Portal_OnOpened(PortalEntranceController portalEntrance)
    {
        CleanUpLooseItems();
        SetShowerComplexity(false);
    }

    void Portal_OnClosed(PortalEntranceController portalEntrance)
    {
        SetShowerComplexity(true);
    }

    /// <summary>
    /// True activates every complex object and deactivates every simple one; false does the
    /// reverse. Neither array nor its entries may be null.
    /// </summary>
    void SetShowerComplexity(bool isComplex)
    {
        for (int i = 0; i < complexShowerObjects.Length; i++) 
        {
            complexShowerObjects[i].SetActive(isComplex);
        }

        for (int i = 0; i < simpleShowerObjects.Length; i++) 
        {
            simpleShowerObjects[i].SetActive(!isComplex);
        }
    }

    void CleanUpLooseItems()
    {
    }
}
