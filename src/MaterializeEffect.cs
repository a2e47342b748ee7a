/*
 * Exposes a materialize effect built from serialized settings. Both public methods hand the same
 * wireframe material, particle systems, colors, timings, suspension flag and clip to
 * MaterializeHelper.MaterializeItem, and they differ only in the target object. The returned
 * Coroutine lets callers yield until the helper's sequence completes. Settings are read at call
 * time, so inspector changes apply to the next call.
 */
using LanlaLin;
using UnityEngine;

public class MaterializeEffect : MonoBehaviour
{
    [SerializeField]
    private Material wireframeMaterial;

    [SerializeField]
    private ParticleSystem[] particleEffects;

    /// <summary>
    /// Start and end colors for the frame and the wire, plus start colors for the solid tint and
    /// emission; no final solid colors are configured here.
    /// </summary>
    [Header("Color")]
    [SerializeField]
    private Color initialFrameColor;
    [SerializeField]
    private Color finalFrameColor;
    [SerializeField]
    private Color initialWireColor;
    [SerializeField]
    private Color finalWireColor;
    [SerializeField]
    private Color initialSolidTintColor;
    [SerializeField]
    private Color initialSolidEmissionColor;

    /// <summary>
    /// Passed in this order: wireframe fade, pause, solid fade, then a final hang.
    /// </summary>
    [Header("Timing")]
    [SerializeField]
    private float wireFrameFadeDuration = 1f;
    [SerializeField]
    private float wireFramePauseDuration = 0.25f;
    [SerializeField]
    private float solidFadeDuration = 0.5f;
    [SerializeField]
    private float endFadeHangDuration = 0.25f;

    [Header("Sound")]
    [SerializeField]
    private AudioClip appearClip;

    [Tooltip("When Disabled The Materialized Object's rigidbody will not be altered")]
    [SerializeField]
    private bool useObjectSuspension = true;

    /// <summary>
    /// Materializes this component's own GameObject.
    /// </summary>
    public Coroutine Materialize()
    {
        // Argument order differs from field order: useObjectSuspension is passed before
        // endFadeHangDuration.
        return MaterializeHelper.MaterializeItem(this,
                                                 gameObject,
                                                 wireframeMaterial,
                                                 particleEffects,
                                                 initialFrameColor,
                                                 finalFrameColor,
                                                 initialWireColor,
                                                 finalWireColor,
                                                 initialSolidTintColor,
                                                 initialSolidEmissionColor,
                                                 wireFrameFadeDuration,
                                                 wireFramePauseDuration,
                                                 solidFadeDuration,
                                                 useObjectSuspension,
                                                 endFadeHangDuration,
                                                 appearClip);
    }

    /// <summary>
    /// Applies the same settings to another GameObject, with this component passed as the first
    /// argument, as in Materialize.
    /// </summary>
    public Coroutine MaterializeItem(GameObject item)
    {
        return MaterializeHelper.MaterializeItem(this,
                                                 item,
                                                 wireframeMaterial,
                                                 particleEffects,
                                                 initialFrameColor,
                                                 finalFrameColor,
                                                 initialWireColor,
                                                 finalWireColor,
                                                 initialSolidTintColor,
                                                 initialSolidEmissionColor,
                                                 wireFrameFadeDuration,
                                                 wireFramePauseDuration,
                                                 solidFadeDuration,
                                                 useObjectSuspension,
                                                 endFadeHangDuration,
                                                 appearClip);
    }
}
