/*
 * A module completed by moving a hinged lever into the lock opposite its current one, with the
 * upper or lower light showing which.
 */
using UnityEngine;
using LanlaLin;

public class MicroverseModule_Lever : MicroverseMachineModuleController
{
    [SerializeField] private LanlaLin.GrabbableHinge lever;
    [SerializeField] private MeshRenderer upperLight;
    [SerializeField] private MeshRenderer lowerLight;
    [SerializeField] private Material lightOnMaterial;
    [SerializeField] private Material lightOffMaterial;

    private bool isRequiringUpperLock;

    private void OnEnable()
    {
        lever.OnUpperLocked += UpperLocked;
        lever.OnLowerLocked += LowerLocked;
    }

    private void OnDisable()
    {
        lever.OnUpperLocked -= UpperLocked;
        lever.OnLowerLocked -= LowerLocked;
    }

    private void UpperLocked(GrabbableHinge hinge, bool isInitial)
    {
        // The isInitial flag is not consulted, so any upper lock while awaiting completes the
        // module.
        if(IsAwaitingAction && isRequiringUpperLock)
        {
            CompleteModule();
        }
    }

    private void LowerLocked(GrabbableHinge hinge, bool isInitial)
    {
        if(IsAwaitingAction && !isRequiringUpperLock)
        {
            CompleteModule();
        }
    }

    protected override void ActivateModule()
    {
        // Upper is required when the lever is locked or soft-locked at the lower end; in any other
        // position, including between locks, lower is required.
        isRequiringUpperLock = lever.IsLowerLocked || lever.IsLowerSoftLocked;

        if(isRequiringUpperLock)
        {
            upperLight.material = lightOnMaterial;
        }
        else
        {
            lowerLight.material = lightOnMaterial;
        }
    }

    protected override void DeactivateModule()
    {
        upperLight.material = lightOffMaterial;
        lowerLight.material = lightOffMaterial;
    }
}
