/*
 * When the base class reports low GPU performance, this turns bloom off and lowers the camera's
 * render scale. Otherwise bloom stays on and the scale is 1.
 */
using LanlaLin;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class GPUDependentCameraSettings : GPUPerfChecker
{
    protected override void SetupBasedOnPerf(bool isLowPerf)
    {
        if (this.bloom != null)
        {
            this.bloom.enabled = !isLowPerf;
        }
        if (this.valveCamera != null)
        {
            // With the default, low-performance rendering uses 0.857 of the full render target
            // scale.
            this.valveCamera.m_defaultRenderTargetScaleWithoutAdaptive = (isLowPerf ? this.renderScaleForLowPerf : 1f);
        }
    }

    [SerializeField]
    private BloomOptimized bloom;

    [SerializeField]
    private ValveCamera valveCamera;

    [SerializeField]
    private float renderScaleForLowPerf = 0.857f;
}
