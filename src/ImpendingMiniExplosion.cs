using System;
using UnityEngine;

// Token: 0x020003FD RID: 1021
[Serializable]
public class ImpendingMiniExplosion
{
    // Token: 0x06001F6C RID: 8044 RVA: 0x00005F79 File Offset: 0x00004179
    public ImpendingMiniExplosion(Vector3 pos, float time)
    {
        // Holds a position and a time for one impact. [Serializable] lets it be stored in Unity's
        // serialized fields.
        this.impactPos = pos;
        this.impactTime = time;
    }

    // Token: 0x04001B4A RID: 6986
    public Vector3 impactPos;

    // Token: 0x04001B4B RID: 6987
    public float impactTime;
}
