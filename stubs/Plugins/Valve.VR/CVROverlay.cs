// Stand-in for OpenVR's IVROverlay interface (CVROverlay); the runtime never hands one out, and every call fails as without a runtime.
namespace Valve.VR
{
    public class CVROverlay
    {
        internal CVROverlay()
        {
        }

        /// <summary>
        /// Fails every time with a zero handle, where OpenVR's compositor would create the overlay
        /// and fill in its handle.
        /// </summary>
        public EVROverlayError CreateOverlay(string pchOverlayKey, string pchOverlayFriendlyName, ref ulong pOverlayHandle)
        {
            pOverlayHandle = 0;
            return EVROverlayError.RequestFailed;
        }

        public EVROverlayError FindOverlay(string pchOverlayKey, ref ulong pOverlayHandle)
        {
            pOverlayHandle = 0;
            return EVROverlayError.UnknownOverlay;
        }

        /// <summary>
        /// No overlay can exist here, so this and each call below reports an invalid handle.
        /// </summary>
        public EVROverlayError DestroyOverlay(ulong ulOverlayHandle)
        {
            return EVROverlayError.InvalidHandle;
        }

        public EVROverlayError ShowOverlay(ulong ulOverlayHandle)
        {
            return EVROverlayError.InvalidHandle;
        }

        public EVROverlayError HideOverlay(ulong ulOverlayHandle)
        {
            return EVROverlayError.InvalidHandle;
        }

        public EVROverlayError SetOverlayAlpha(ulong ulOverlayHandle, float fAlpha)
        {
            return EVROverlayError.InvalidHandle;
        }

        public EVROverlayError SetOverlayColor(ulong ulOverlayHandle, float fRed, float fGreen, float fBlue)
        {
            return EVROverlayError.InvalidHandle;
        }

        public EVROverlayError SetOverlayTexture(ulong ulOverlayHandle, ref Texture_t pTexture)
        {
            return EVROverlayError.InvalidHandle;
        }

        public EVROverlayError SetOverlayTextureBounds(ulong ulOverlayHandle, ref VRTextureBounds_t pOverlayTextureBounds)
        {
            return EVROverlayError.InvalidHandle;
        }

        public EVROverlayError SetOverlayWidthInMeters(ulong ulOverlayHandle, float fWidthInMeters)
        {
            return EVROverlayError.InvalidHandle;
        }

        public EVROverlayError SetOverlayTransformAbsolute(ulong ulOverlayHandle, ETrackingUniverseOrigin eTrackingOrigin, ref HmdMatrix34_t pmatTrackingOriginToOverlayTransform)
        {
            return EVROverlayError.InvalidHandle;
        }

        public EVROverlayError SetOverlayTransformTrackedDeviceRelative(ulong ulOverlayHandle, uint unTrackedDevice, ref HmdMatrix34_t pmatTrackedDeviceToOverlayTransform)
        {
            return EVROverlayError.InvalidHandle;
        }

        /// <summary>
        /// The name is built from the enum member here; OpenVR asks the runtime for it.
        /// </summary>
        public string GetOverlayErrorNameFromEnum(EVROverlayError error)
        {
            return "VROverlayError_" + error;
        }
    }
}
