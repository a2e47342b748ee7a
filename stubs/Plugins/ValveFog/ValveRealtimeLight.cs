// Stand-in for The Lab Renderer's ValveRealtimeLight: keeps its shadow settings; no shadows are drawn.
using UnityEngine;

public class ValveRealtimeLight : MonoBehaviour
{
    public float m_shadowAngle;
    public float m_shadowNearClip;
    public float m_shadowFarClip;
}
