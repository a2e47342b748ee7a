/*
 * Replaces the gun with two spawned halves that are pushed apart, plays an optional break sound at
 * this module's position, then completes the brain effect.
 */
using LanlaLin.Audio;
using LanlaLin.Brain;
using UnityEngine;


public class BrainControlledModule_RickGun_Breaks : BrainControlledModule 
{
    [SerializeField]
    private GameObject GunHalf1;
    [SerializeField]
    private GameObject GunHalf2;

    [Space]
    [SerializeField]
    private AudioClip breakSoundClip = null;
    
    [SerializeField]
    private Transform Half1pos;
    [SerializeField]
    private Transform Half2pos;

    /// <summary>
    /// Switches the spud dronch weapon for the broken prefab.
    /// </summary>
    public void BreakGun(BrainEffectInstance requestingEffect)
    {
        print("Gun Broke!");
        GameObject go1 = (GameObject)Instantiate(GunHalf1, Half2pos.position, Half2pos.rotation);
        GameObject go2 = (GameObject)Instantiate(GunHalf2, Half1pos.position, Half1pos.rotation);

        // Both halves get 150 upward; go1 is pushed back along its own forward axis and go2
        // forward, so they fly in opposite directions.
        go1.GetComponent<Rigidbody>().AddForce((go1.transform.forward * -150) + (Vector3.up * 150));
        go2.GetComponent<Rigidbody>().AddForce((go2.transform.forward * 150) + (Vector3.up * 150));

        // With no clip assigned the break happens silently.
        if (breakSoundClip != null)
        {
            AudioManager.Instance.Play(breakSoundClip, transform.position, 1, 1);
        }

        Complete(requestingEffect);  
    }
}
