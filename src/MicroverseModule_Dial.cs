/*
 * A module completed by releasing the dial at the snap index whose light is lit. The last release
 * index is remembered, so the next requirement differs from where the dial rests.
 */
using UnityEngine;
using LanlaLin;

public class MicroverseModule_Dial : MicroverseMachineModuleController
{
    [SerializeField] private LanlaLin.GrabbableHinge dial;
    [SerializeField] private MeshRenderer[] lights;
    [SerializeField] private Material lightOnMaterial;
    [SerializeField] private Material lightOffMaterial;

    private int requiredSnapIndex;
    private int currentSnapIndex;

    private void OnEnable()
    {
        dial.OnReleasedAtSnapIndex += ReleasedAtSnapIndex;
    }

    private void OnDisable()
    {
        dial.OnReleasedAtSnapIndex -= ReleasedAtSnapIndex;
    }

    private void ReleasedAtSnapIndex(LimitedIndirectGrabbableController controller, int index)
    {
        if(IsAwaitingAction && index == requiredSnapIndex)
        {
            CompleteModule();
        }

        // Recorded after the check, including releases while no action is awaited.
        currentSnapIndex = index;
    }

    protected override void ActivateModule()
    {
        // A roll matching the current index steps back one with wrap: with 4 lights, current 0 and
        // a roll of 0, the result is 3.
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
