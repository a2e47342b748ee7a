/*
 * Surface kinds; Metal is forced to 3, so None follows as 4.
 */
using UnityEngine;
using UnityEngine.Events;

public enum MortyMechSurfaceType {
    Organic,
    Glass,
    Metal = 3,
    None
}
