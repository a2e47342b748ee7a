// Stand-in for the SteamVR plug-in's SteamVR_Render: keeps the pause flag; nothing is submitted to a compositor.
using UnityEngine;

public class SteamVR_Render : MonoBehaviour
{
    public static bool pauseRendering { get; set; }
}
