/*
 * Mirrors chemistry set events onto three animators. Added objects fill the solids, a correct item
 * fills the center, and a drain empties both. The liquid blend follows the set's fluid volume
 * every frame. The filled flags let each Fill or Drain trigger fire only once per change of state,
 * so repeated events don't queue extra triggers.
 */
using UnityEngine;

public class ChemistrySetAnimationController : MonoBehaviour
{
    [SerializeField]
    private Animator solidsAnimator;
    [SerializeField]
    private Animator liquidsAnimator;
    [SerializeField]
    private Animator centerAnimator;
    [SerializeField]
    private ChemistrySetController chemSet;

    private float targetLiquidScrubAmount;
    [SerializeField]
    private float volume;
    [SerializeField]
    private float maxVolume;

    private bool solidFilled;
    private bool centerFilled;

    void OnEnable()
    {
        chemSet.OnDrain += Flush;
        chemSet.OnObjectAdded += SolidFill;
        chemSet.OnCorrectItem += CenterFill;
    }

    void OnDisable()
    {
        chemSet.OnDrain -= Flush;
        chemSet.OnObjectAdded -= SolidFill;
        chemSet.OnCorrectItem -= CenterFill;
    }

    void Flush()
    {        
        if (solidFilled)
        {
            solidsAnimator.SetTrigger("Drain");
            solidFilled = false;                 
        }

        if (centerFilled)
        {
            centerAnimator.SetTrigger("Drain");
            centerFilled = false;
        }       
    }

    void SolidFill()
    {
        if (!solidFilled)
        {
            solidsAnimator.SetTrigger("Fill");
            solidFilled = true;
        }
    }     

    void CenterFill()
    {
        if (!centerFilled)
        {
            centerAnimator.SetTrigger("Fill");
            centerFilled = true;
        }
    }

    void LiquidFill()
    {
        volume = chemSet.FluidVolume;
        // Mathf.Lerp clamps its factor, so the blend is volume/maxVolume held to 0–1: 50 of 200
        // gives 0.25, and 300 of 200 gives 1.
        liquidsAnimator.SetFloat("Blend",
                    Mathf.Lerp(0, 1, volume / maxVolume));
    }

    void Update()
    {
        LiquidFill();
    }
}
