/*
 * Enables the surface spawner while the hatch hinge is locked at its lower end and disables it
 * when that lower lock releases. Subscriptions follow this component's enabled state.
 */
using UnityEngine;

using LanlaLin;

public class HatchYouseeksSpawnerController : MonoBehaviour 
{
    [SerializeField]
    private GrabbableHinge hatchHinge;
    [SerializeField]
    private YouseeksSurfaceSpawner spawner;

	private void OnEnable () 
    {
        hatchHinge.OnLowerLocked += HatchHinge_OnLowerLocked;
        hatchHinge.OnLowerUnlocked += HatchHinge_OnLowerUnlocked;
	}

    private void OnDisable()
    {
        hatchHinge.OnLowerLocked -= HatchHinge_OnLowerLocked;
        hatchHinge.OnLowerUnlocked -= HatchHinge_OnLowerUnlocked;
    }

    private void HatchHinge_OnLowerUnlocked(GrabbableHinge obj)
    {
        if(spawner != null)
        {
            spawner.enabled = false;
        }
    }

    /// <summary>
    /// The bool argument is ignored, so both initial and later lower locks enable the spawner.
    /// </summary>
    private void HatchHinge_OnLowerLocked(GrabbableHinge arg1, bool arg2)
    {
        if(spawner != null)
        {
            spawner.enabled = true;
        }
    }
}
