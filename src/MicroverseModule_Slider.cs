/*
 * A module completed by releasing the slider at the snap index whose light is lit, choosing each
 * new requirement away from where the slider was last released.
 */
using UnityEngine;
using LanlaLin;

public class MicroverseModule_Slider : MicroverseMachineModuleController
{
    [SerializeField] private LanlaLin.GrabbableSlider slider;
    [SerializeField] private LanlaLin.GrabbableItem sliderGrabbable;
    [SerializeField] private MeshRenderer[] lights;
    [SerializeField] private Material lightOnMaterial;
    [SerializeField] private Material lightOffMaterial;

    private int requiredSnapIndex;
    private int currentSnapIndex;

    private void OnEnable()
    {
        slider.OnReleasedAtSnapIndex += ReleasedAtSnapIndex;
    }

    private void OnDisable()
    {
        slider.OnReleasedAtSnapIndex -= ReleasedAtSnapIndex;
    }

    private void ReleasedAtSnapIndex(LimitedIndirectGrabbableController controller, int index)
    {
        // Completion is checked before currentSnapIndex is updated, and releases while no action
        // is awaited still update it.
        if(IsAwaitingAction && index == requiredSnapIndex)
        {
            CompleteModule();
        }

        currentSnapIndex = index;
    }
    
    protected override void ActivateModule()
    {
        // Random.Range excludes lights.Length. A roll equal to the current index becomes the one
        // below it, wrapping from 0 to the last light, so with two or more lights the slider must
        // move.
        requiredSnapIndex = Random.Range(0, lights.Length);

        if(requiredSnapIndex == currentSnapIndex)
        {
            requiredSnapIndex--;
            
            if(requiredSnapIndex < 0)
            {
                requiredSnapIndex = lights.Length - 1;
            }
        }

        lights[requiredSnapIndex].material = lightOnMaterial;
    }

    protected override void DeactivateModule()
    {
        for(int i = 0; i < lights.Length; ++i)
        {
            lights[i].material = lightOffMaterial;
        }
    }
}
