/*
 * Stops a particle system when any item is attached to the given attach point. It listens only
 * while this component is enabled, so attachments made while it is disabled do not stop it.
 */
using UnityEngine;
using LanlaLin;

public class DisableOnAttach : MonoBehaviour {

    [SerializeField]
    private AttachablePoint mustBeAttached;
    [SerializeField]
    private ParticleSystem disableMe;

	private void OnEnable()
    {
        mustBeAttached.OnObjectWasAttached += NowAttached;
    }
    private void NowAttached(AttachablePoint arg1, AttachableItem arg2)
    {
        disableMe.Stop();
    }
    private void OnDisable()
    {
        mustBeAttached.OnObjectWasAttached -= NowAttached;
    }

}
