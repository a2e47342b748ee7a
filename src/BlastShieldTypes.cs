/*
 * Callback type taking a blast shield, plus its four-phase raise and lower cycle.
 */
using UnityEngine;
using UnityEngine.AI;

public delegate void BlastShieldEventHandler(BlastShieldController blastShield);

public enum BlastShieldState {
    Lowered,
    Raising,
    Raised,
    Lowering
}
