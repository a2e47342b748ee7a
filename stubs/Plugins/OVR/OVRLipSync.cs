// Stand-in for the Oculus LipSync plug-in's OVRLipSync: the viseme list and the frame of viseme weights.
public class OVRLipSync
{
    public enum ovrLipSyncViseme
    {
        sil,
        PP,
        FF,
        TH,
        DD,
        kk,
        CH,
        SS,
        nn,
        RR,
        aa,
        E,
        ih,
        oh,
        ou,
        Count
    }

    public struct ovrLipSyncFrame
    {
        public int frameNumber;
        public int frameDelay;
        public float[] Visemes;

        public ovrLipSyncFrame(int init)
        {
            frameNumber = init;
            frameDelay = init;
            Visemes = new float[(int)ovrLipSyncViseme.Count];
        }
    }
}
