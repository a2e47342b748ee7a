/*
 * Stops every listed particle system, including its child systems, whenever this component is
 * disabled.
 */
using UnityEngine;

public class DisablePFXOnTeleport : MonoBehaviour {

    [SerializeField]
    private ParticleSystem[] pfxToDisable;

    private void OnDisable()
    {
        for (int i = 0; i < pfxToDisable.Length; ++i)
        {
            pfxToDisable[i].Stop(true);
        }
    }

}
