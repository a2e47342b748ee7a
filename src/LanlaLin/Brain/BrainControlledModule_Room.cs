/*
 * Reports environment facts to the world-event system for brain effects: playspace size class,
 * headset hardware and VR platform. Each method picks one of the serialized WorldItemData markers
 * for the detected value, raises it through WorldEventsManager under a fixed event key, and
 * completes the requesting effect. Hardware or a platform without a mapping only logs a warning
 * and raises nothing.
 */
using UnityEngine;
using LanlaLin.Brain;
using LanlaLin.PlaySpaceCustomizer;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_Room : BrainControlledModule
    {
        /// <summary>
        /// These are thresholds on room width in meters. Widths below MEDIUM_PLAYSPACE_X are small,
        /// widths below LARGE_PLAYSPACE_X are medium, and all others are large.
        /// </summary>
        private const float SMALL_PLAYSPACE_X = 2f;
        private const float MEDIUM_PLAYSPACE_X = 2.5f;
        private const float LARGE_PLAYSPACE_X = 3f;

        [SerializeField] private WorldItemData smallPlayspaceWID = null;
        [SerializeField] private WorldItemData mediumPlayspaceWID = null;
        [SerializeField] private WorldItemData largePlayspaceWID = null;

        [SerializeField] private WorldItemData platformSteamVRWID = null;
        [SerializeField] private WorldItemData platformOculusWID = null;

        [SerializeField] private WorldItemData hardwareOculusWID = null;
        [SerializeField] private WorldItemData hardwareSteamVRWID = null;

        public void GetPlayspaceSize(BrainEffectInstance requestingEffect)
        {
            LayoutConfiguration config = Room.activeRoom.configuration;
            // Without a layout configuration the room is treated as 3 m wide, which is large. A
            // 2.7 m room is below 3 but not below 2.5, so the medium item is raised.
            Vector2 roomDimension = (config == null) ? new Vector2(3f, 0) : config.sizeInMeters;

            if (roomDimension.x < LARGE_PLAYSPACE_X) //small or medium room?
            {
                if (roomDimension.x < MEDIUM_PLAYSPACE_X)
                {
                    WorldEventsManager.Instance.EventOccurredSingleItem(smallPlayspaceWID, "PLAYSPACE_SIZE");
                }
                else
                {
                    WorldEventsManager.Instance.EventOccurredSingleItem(mediumPlayspaceWID, "PLAYSPACE_SIZE");
                }
            }
            else
            {
                WorldEventsManager.Instance.EventOccurredSingleItem(largePlayspaceWID, "PLAYSPACE_SIZE");
            }

            Complete(requestingEffect);
        }

        public void GetHardware(BrainEffectInstance requestingEffect)
        {
            // Only OculusRift and SteamVRCompatible map to an event; any other value logs and
            // still completes.
            VRPlatformHardwareType hardware = VRPlatform.GetCurrVRPlatformHardwareType();
            if (hardware == VRPlatformHardwareType.OculusRift)
            {
                WorldEventsManager.Instance.EventOccurredSingleItem(hardwareOculusWID, "HARDWARE");
            }
            else if (hardware == VRPlatformHardwareType.SteamVRCompatible)
            {
                WorldEventsManager.Instance.EventOccurredSingleItem(hardwareSteamVRWID, "HARDWARE");
            }
            else
            {
                Debug.LogWarning(hardware + " not accounted for in Brains");
            }

            Complete(requestingEffect);
        }

        public void GetPlatform(BrainEffectInstance requestingEffect)
        {
            // Only Oculus and SteamVR map to an event; any other platform logs a warning, raises
            // nothing and still completes.
            VRPlatformTypes platform = VRPlatform.GetCurrVRPlatformType();
            if (platform == VRPlatformTypes.Oculus)
            {
                WorldEventsManager.Instance.EventOccurredSingleItem(platformOculusWID, "PLATFORM");
            }
            else if (platform == VRPlatformTypes.SteamVR)
            {
                WorldEventsManager.Instance.EventOccurredSingleItem(platformSteamVRWID, "PLATFORM");
            }
            else
            {
                Debug.LogWarning(platform + " not accounted for in Brains");
            }

            Complete(requestingEffect);
        }
    }
}
