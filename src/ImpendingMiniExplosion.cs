/*
 * Serializable record that pairs a world impact position with its impact time.
 */
using System;
using UnityEngine;

[Serializable]
public class ImpendingMiniExplosion
{
    public ImpendingMiniExplosion(Vector3 pos, float time)
    {
        this.impactPos = pos;
        this.impactTime = time;
    }

    public Vector3 impactPos;

    public float impactTime;
}
