/*
 * On entering its Animator state, writes the inspector-chosen Idle enum value into the "idle"
 * integer parameter.
 */
using UnityEngine;
public class AnimatorIdleStateManager : StateMachineBehaviour
{
    public Idle idle;
    /// <summary>
    /// Hashed once per instance so each state entry skips the string lookup.
    /// </summary>
    int idleHash = Animator.StringToHash("idle");

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger(idleHash, (int)idle);
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }
}
