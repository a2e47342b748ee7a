// Stand-in for the SteamVR plug-in's SteamVR_TrackedObject: the device index it follows; with no runtime no pose arrives, so it is never valid.
using UnityEngine;

public class SteamVR_TrackedObject : MonoBehaviour
{
    public enum EIndex
    {
        None = -1,
        Hmd = 0,
        Device1, Device2, Device3, Device4, Device5, Device6, Device7, Device8,
        Device9, Device10, Device11, Device12, Device13, Device14, Device15
    }

    public EIndex index;

    public bool isValid { get; private set; }

    public void SetDeviceIndex(int index)
    {
        if (System.Enum.IsDefined(typeof(EIndex), index))
        {
            this.index = (EIndex)index;
        }
    }
}
