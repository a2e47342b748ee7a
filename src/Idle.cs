/*
 * Idle variants with pinned numbers; 2 has no name, so casting 2 gives no member.
 */
using UnityEngine;

public enum Idle
{
    Standing = 0,
    SittingInCar = 1,
    FixingCarSitting = 3,
    ShootoutPanic = 4,
    FixingCarStanding = 5,
    SittingInCarShootout = 6,
}
