/*
 * Swaps the wrist model for its opened version and plays a bleed effect, but only when this
 * module's grandparent object is named HandRight. The effect completes either way.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Brain;

public class BrainControlledModule_Wrist_Opener : BrainControlledModule
{
    [SerializeField] GameObject WristModel;
    [SerializeField] GameObject WristOpen;
    [SerializeField] AttachablePoint WatchPoint;
    [SerializeField] ParticleSystem Bleed;
    [SerializeField] AnimatedHandController Animator;

    public void OpenWrist(BrainEffectInstance requestingEffect)
    {
        // This needs both a parent and a grandparent. Under a grandparent with any other name,
        // nothing changes.
        if (transform.parent.parent.gameObject.name == "HandRight")
        {
            WristModel.SetActive(false);
            WristOpen.SetActive(true);

            Bleed.Play();
        }

        Complete(requestingEffect);
    }

}
