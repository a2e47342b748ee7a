/*
 * Applies one bottle variant's look and behaviour to a spawned bottle; BeerBottlePrefabIniter.Init
 * calls Setup once with its inspector values. Material and break prefab go to every listed
 * renderer and shatter component, while item data, particle colour and dispensed fluid are applied
 * only when both the target component and the value exist.
 */
using UnityEngine;
using LanlaLin;

public class BeerBottleController : MonoBehaviour 
{
    [SerializeField]
    private Renderer[] renderers;
    [SerializeField]
    private ShatterOnCollision[] shatterOnCollisions;
    [SerializeField]
    private WorldItem worldItem;
    [SerializeField]
    private ParticleSystem fluidPFX;
    [SerializeField]
    private GravityDispensingItem gravityDispensingItem;
    
    public void Setup(Material mainMaterial, GameObject shatterPrefab, WorldItemData worldItemData, Color fluidPFXcolor, WorldItemData fluidWorldItemData)
    {
        // Neither array is null-checked, so both must be assigned, though either may be empty.
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sharedMaterial = mainMaterial; //must be sharedMaterial to avoid path logic
        }

        for (int i = 0; i < shatterOnCollisions.Length; i++)
        {
            shatterOnCollisions[i].SetBreakPrefab(shatterPrefab);
        }

        // A null worldItemData leaves the prefab's own item data in place.
        if ((worldItem != null) && (worldItemData != null))
        {
            worldItem.ManualSetData(worldItemData);
        }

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
