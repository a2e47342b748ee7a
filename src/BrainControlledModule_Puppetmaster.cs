using LanlaLin.Brain;
using RootMotion.Dynamics;
using UnityEngine;

public class BrainControlledModule_Puppetmaster : BrainControlledModule 
{
    [SerializeField]
    private PuppetMaster puppetmaster = null;
    
    private bool cachedState = false;

	/// <summary>
	/// Turns on or off the Puppetmaster influence via mapping weight.
	/// </summary>
    public void TogglePuppetmasterInfluence(BrainEffectInstance requestingEffect, bool usePuppet)
    {
        if (puppetmaster != null)
        {
            // Only an exact weight of 1 counts as on, so a blend such as 0.5 is cached as off. The
            // cache is read before the weight is overwritten, and each toggle replaces it, so two
            // toggles in a row lose the first state.
            cachedState = puppetmaster.mappingWeight == 1 ? true : false;
            puppetmaster.mappingWeight = usePuppet ? 1f : 0;
        }

        Complete(requestingEffect);
    }

    public void RestorePreviousState(BrainEffectInstance requestingEffect)
    {
        // When the cached state is off, the weight is set back to 0.
        if (cachedState)
        {
            puppetmaster.mappingWeight = 1;
        }
        else if (puppetmaster != null)
        {
            puppetmaster.mappingWeight = 0;
        }

        Complete(requestingEffect);
    }

}
