/*
 * Switches a bulb between its on and off look.
 */
using UnityEngine;

public class LightBulbController : MonoBehaviour
{
    [SerializeField]
    private Renderer bulbRenderer;
    [SerializeField]
    private Renderer baseRenderer;
    [SerializeField]
    private Material onMaterial;
    [SerializeField]
    private Material offMaterial;

    public void SetPower(bool isPowered)
    {
        // Only the bulb's material changes; sharedMaterial assigns without making a per-renderer
        // copy.
        bulbRenderer.sharedMaterial = isPowered ? onMaterial : offMaterial;
        // Both renderers' objects move to layer 10 when powered and back to layer 0, Default, when
        // not.
        bulbRenderer.gameObject.layer = isPowered ? 10 : 0;
        baseRenderer.gameObject.layer = isPowered ? 10 : 0;
    }
}
