/*
 * Switches a fog object on or off when the player teleports into or out of the zone whose
 * UniqueObjectData is deathZoneData, and counts each arrival from another zone. The fog starts
 * hidden in Awake. The teleport handler is added on enable and removed on disable, but only while
 * the global storage and its teleport controller still exist.
 */
using UnityEngine;
using LanlaLin.Teleportation;
using LanlaLin;

public class DeathScene : MonoBehaviour {

    [SerializeField]
    private UniqueObjectData deathZoneData;
    [SerializeField]
    private ValveFog deathFog;

    public static DeathController Instance;

    /// <summary>
    /// Counts arrivals into the death zone from a different zone.
    /// </summary>
    private int deathCount;

    [SerializeField]
    private Color fadeColor;
    private Coroutine deathRoutine;

    private void Awake()
    {
        deathFog.gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start () {
    }

    private void OnEnable()
    {
            GlobalStorage.Instance.TeleportationController.OnTeleport += OnTeleport;
    }
    private void OnDisable()
    {
            // Unsubscribes only while the storage and its teleport controller are still present.
            if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null)
            {
                GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= OnTeleport;
            }
    }

    private void OnTeleport(TeleportZone currentZone, TeleportZone previousZone)
    {

		// Leaving is tested first, so a teleport out of the death zone turns the fog off,
		// unless the target is also the death zone.
		if (previousZone.UniqueObjectData == deathZoneData)
        {
            SwitchAmbience(currentZone.UniqueObjectData == deathZoneData);
        }
        else if (currentZone.UniqueObjectData == deathZoneData)
        {
            SwitchAmbience(true);
            ++deathCount;
        }
    }

    void SwitchAmbience(bool deathSceneActive)
    {
        deathFog.gameObject.SetActive(deathSceneActive);
    }

}
