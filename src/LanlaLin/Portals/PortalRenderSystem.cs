using UnityEngine;
using Valve.VR;


namespace LanlaLin.Portals
{
    ///// <summary>
    ///// A static class that handles rendering through a portal.
    ///// </summary>
    public static class PortalRenderSystem
    {
        // Constants

        // The minimum distance the portal camera's near clip plane will be to the threshold.
        private const float MIN_NEAR_CLIP_DISTANCE = 0.01f;

        // The far clip distance of the portal camera.
        private const float FAR_CLIP_DISTANCE = 100;

        // The array index of the left eye.
        private const int LEFT_EYE_INDEX = 0;

        // The array index of the right eye
        private const int RIGHT_EYE_INDEX = 1;

        /// <summary>
        /// Renders from the eye position through the portal.
        /// </summary>
        /// <param name="portalCam"> The portal camera. </param>
        /// <param name="eyeCam"> The eye camera. </param>
        /// <param name="leftEyeTex"> The left eye texture. </param>
        /// <param name="rightEyeTex"> The right eye texture. </param>
        /// <param name="thisSideRoot"> The transform of the threshold on this side. </param>
        /// <param name="otherSideRoot"> The transform of the threshold on the other side. </param>
        /// <param name="nearClipTransform"> The transform that represents the near clip plane of the portal camera. </param>
        /// <param name="nearClipOffset"> The offset of the near clip plane. </param>
        /// <param name="isMirror"> If the portal is a mirror. </param>
        public static void Render(Camera portalCam, Camera eyeCam, RenderTexture leftEyeTex, RenderTexture rightEyeTex, Transform thisSideRoot, Transform otherSideRoot, Transform nearClipTransform, float nearClipOffset, bool isMirror, bool renderBehindThreshold, bool isMonoscopic)
        {
            // The left eye is always rendered. The right eye is rendered only in stereo, so a
            // monoscopic portal fills only the left texture.
            RenderFromEye(LEFT_EYE_INDEX, portalCam, eyeCam, leftEyeTex, thisSideRoot, otherSideRoot, nearClipTransform, nearClipOffset, isMirror, renderBehindThreshold);
            if (!isMonoscopic)
            {
                RenderFromEye(RIGHT_EYE_INDEX, portalCam, eyeCam, rightEyeTex, thisSideRoot, otherSideRoot, nearClipTransform, nearClipOffset, isMirror, renderBehindThreshold);
            }
        }

        /// <summary>
        /// Render from the eye position through the portal.
        /// </summary>
        /// <param name="eyeIndex"> The index of the eye to render. </param>
        /// <param name="eyeTex"> The texture to render into. </param>
        private static void RenderFromEye(int eyeIndex, Camera portalCam, Camera eyeCam, RenderTexture eyeTex, Transform thisSideRoot, Transform otherSideRoot, Transform nearClipTransform, float nearClipOffset, bool isMirror, bool renderBehindThreshold)
        {
            // This places the portal camera relative to otherSideRoot the same way the eye sits
            // relative to thisSideRoot. Each eye starts again from this pose, so the eye offsets
            // below never build up across calls.
            MimicTransform.Mimic(eyeCam.transform, thisSideRoot, portalCam.transform, otherSideRoot, isMirror);

            // This is the ratio of the roots' X scales: other 2 and this 1 gives 2. A zero scale
            // on this side gives infinity, or NaN for 0/0, and both fall back to 1.
            float scaleDiff = otherSideRoot.localScale.x / thisSideRoot.localScale.x;
            if (float.IsNaN(scaleDiff) || float.IsInfinity(scaleDiff))
            {
                scaleDiff = 1;
            }

            // The camera shifts half the stereo separation along its own X axis. With a separation
            // of 0.064 the left eye moves -0.032 and the right eye +0.032.
            portalCam.transform.Translate((eyeIndex == LEFT_EYE_INDEX ? -1 : 1) * eyeCam.stereoSeparation / 2 * scaleDiff, 0, 0, Space.Self);

            // The eye camera's per-eye projection is used so the portal image lines up with what
            // that eye sees.
            portalCam.projectionMatrix = eyeCam.GetStereoProjectionMatrix(eyeIndex == LEFT_EYE_INDEX ? Camera.StereoscopicEye.Left : Camera.StereoscopicEye.Right);
            portalCam.fieldOfView = eyeCam.fieldOfView;

            // The target is set before Render, because Render draws immediately into whatever
            // targetTexture holds.
            portalCam.targetTexture = eyeTex;
            portalCam.Render();
        }

        /// <summary>
        /// Converts a Steam VR HmdMatrix44_t to a Unity Matrix4x4
        /// </summary>
        /// <param name="input"> The input matrix to convert. </param>
        /// <returns></returns>
        private static Matrix4x4 ConvertHmdMatrix(HmdMatrix44_t input)
        {
            // HmdMatrix44_t stores m0..m15 row by row, so element m[row*4+col] maps to
            // m(row)(col). For example, m6 becomes m12.
            Matrix4x4 result = new Matrix4x4();

            result.m00 = input.m0;
            result.m01 = input.m1;
            result.m02 = input.m2;
            result.m03 = input.m3;
            result.m10 = input.m4;
            result.m11 = input.m5;
            result.m12 = input.m6;
            result.m13 = input.m7;
            result.m20 = input.m8;
            result.m21 = input.m9;
            result.m22 = input.m10;
            result.m23 = input.m11;
            result.m30 = input.m12;
            result.m31 = input.m13;
            result.m32 = input.m14;
            result.m33 = input.m15;

            return result;
        }
    }
}
