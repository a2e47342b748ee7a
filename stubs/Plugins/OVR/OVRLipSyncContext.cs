// Stand-in for the Oculus LipSync plug-in's OVRLipSyncContext: no audio is analysed, so its current frame stays all silent (zero visemes).
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class OVRLipSyncContext : MonoBehaviour
{
    OVRLipSync.ovrLipSyncFrame frame = new OVRLipSync.ovrLipSyncFrame(0);

    // Copies the current frame into the caller's; 0 is the plug-in's success code.
    public int GetCurrentPhonemeFrame(ref OVRLipSync.ovrLipSyncFrame inFrame)
    {
        inFrame.frameNumber = frame.frameNumber;
        inFrame.frameDelay = frame.frameDelay;
        frame.Visemes.CopyTo(inFrame.Visemes, 0);
        return 0;
    }
}
