/*
 * Gives access to the whiteboard arm's clips and animated transform, and starts its
 * extend-sweep-retract animation together with a sound at the arm's position.
 */
using UnityEngine;

public class WhiteboardArmController : MonoBehaviour
{
    private const string EXTEND_ARM = "ExtendArm";

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private AnimationClip extendClip;

    /// <summary>
    /// The setter is empty, so assignments are discarded; the clip comes only from the serialized
    /// field.
    /// </summary>
    public AnimationClip ExtendClip { get { return extendClip; } set { } }

    [SerializeField]
    private AnimationClip sweepClip;

    public AnimationClip SweepClip { get { return sweepClip; } set { } }

    [SerializeField]
    private Transform whiteboardArmAnimTransform;

    public Transform WhiteboardArmAnimTransform
    {
        get
        {
            return whiteboardArmAnimTransform;
        }
    }

    [SerializeField, Header("Sound Settings")]
    private AudioClip armExtendClip;

    #region custom methods

    public void ExtendSweepRetract()
    {
        // The string must match a trigger parameter named ExtendArm in the Animator controller.
        animator.SetTrigger(EXTEND_ARM);
        LanlaLin.Audio.AudioManager.Instance.Play(armExtendClip, transform.position);
    }

    #endregion custom methods
}
