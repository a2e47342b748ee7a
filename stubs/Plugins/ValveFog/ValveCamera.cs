// Stand-in for The Lab Renderer's ValveCamera: keeps its render target scale; nothing is drawn.
using UnityEngine;

public class ValveCamera : MonoBehaviour
{
    public float m_defaultRenderTargetScaleWithoutAdaptive = 1f;
}
