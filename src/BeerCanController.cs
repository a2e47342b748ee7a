/*
 * Applies one can variant's material, item data, particle colour and dispensed fluid to a spawned
 * can; BeerCanPrefabIniter.Init calls Setup with its inspector values. Unlike the bottle, a can
 * has no shatter prefab.
 */
using UnityEngine;
using LanlaLin;

public class BeerCanController : MonoBehaviour 
{
    [SerializeField]
    private Renderer[] renderers;
    [SerializeField]
    private WorldItem myWorldItem;
    [SerializeField]
    private ParticleSystem fluidPFX;
    [SerializeField]
    private GravityDispensingItem gravityDispensingItem;

    public void Setup(Material mainMaterial, WorldItemData overrideWorldItemData, Color fluidPFXcolor, WorldItemData fluidWorldItemData)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sharedMaterial = mainMaterial; //must be sharedMaterial to avoid path logic
        }

        // Only the override is checked, so myWorldItem must be assigned whenever an override is
        // supplied.
        if (overrideWorldItemData != null)
        {
            myWorldItem.ManualSetData(overrideWorldItemData);
        }

        // Fluid settings are skipped when the can has no particle system or dispenser.
        if (fluidPFX != null)
        {
            fluidPFX.startColor = fluidPFXcolor;
        }

        if (gravityDispensingItem != null && fluidWorldItemData != null)
        {
            gravityDispensingItem.SetFluidToDispense(fluidWorldItemData);
        }
    }
}
