/*
 * Sets up spawned wine bottles with the inherited bottle settings plus its own quip flag; the
 * spawned prefab must be a WineBottleController.
 */
using UnityEngine;

public class WineIniter : BeerBottlePrefabIniter 
{
    [SerializeField]
    private bool isQuipWine;

    public override MonoBehaviour GetPrefab()
    {
        return prefab;
    }

    public override void Init(MonoBehaviour spawnedPrefab)
    {
        (spawnedPrefab as WineBottleController).Setup(mainMaterial, shatterPrefab, worldItemDataOverride, fluidPFXColor, fluidWorldItemDataOverride, isQuipWine);
    }

}
