using LanlaLin;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

// Token: 0x02000362 RID: 866
public class GPUDependentCameraSettings : GPUPerfChecker
{
    // Token: 0x06001AE7 RID: 6887 RVA: 0x000AB36C File Offset: 0x000A976C
    protected override void SetupBasedOnPerf(bool isLowPerf)
    {
        // On low performance, bloom is turned off and the render target scale becomes
        // renderScaleForLowPerf (0.857 by default). Otherwise bloom is on and the scale is 1. Any
        // reference left unset is skipped.
        if (this.bloom != null)
        {
            this.bloom.enabled = !isLowPerf;
        }
        if (this.valveCamera != null)
        {
            this.valveCamera.m_defaultRenderTargetScaleWithoutAdaptive = (isLowPerf ? this.renderScaleForLowPerf : 1f);
        }
    }

    // Token: 0x040018FF RID: 6399
    [SerializeField]
    private BloomOptimized bloom;

    // Token: 0x04001900 RID: 6400
    [SerializeField]
    private ValveCamera valveCamera;

    // Token: 0x04001901 RID: 6401
    [SerializeField]
    private float renderScaleForLowPerf = 0.857f;
}
