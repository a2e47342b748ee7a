/*
 * Three blast shield layouts: lowered, or raised at the back or front.
 */
using UnityEngine;
using LanlaLin;

public enum BlastShieldSystemConfiguration {
    Lowered,
    RaisedBack,
    RaisedFront
}
