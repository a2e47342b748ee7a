/*
 * Holds one bottle variant's settings for a spawner that uses GetPrefab to pick what to spawn and
 * then calls Init on the new instance. Init forwards every setting to BeerBottleController.Setup.
 */
using UnityEngine;
using LanlaLin;

/// <summary>
/// Inits the prefab of a BeerBottle that has a different main material.
/// </summary>
public class BeerBottlePrefabIniter : MonoBehaviourPrefabIniter
{
    [SerializeField]
    protected BeerBottleController prefab;
    [SerializeField]
    protected Material mainMaterial;
    [SerializeField]
    protected GameObject shatterPrefab;
    [SerializeField]
    protected WorldItemData worldItemDataOverride;

    /// <summary>
    /// Left at Color.clear, a bottle with a fluid particle system gets fully transparent particles.
    /// </summary>
    [SerializeField]
    protected Color fluidPFXColor = Color.clear;
    [SerializeField]
    protected WorldItemData fluidWorldItemDataOverride;

    public override MonoBehaviour GetPrefab()
    {
        return prefab;
    }

    public override void Init(MonoBehaviour spawnedPrefab)
    {
        // The cast yields null for any other component type, and the Setup call would then throw,
        // so Init expects the instance spawned from GetPrefab.
        BeerBottleController spawn = spawnedPrefab as BeerBottleController;
        spawn.Setup(mainMaterial, shatterPrefab,worldItemDataOverride, fluidPFXColor, fluidWorldItemDataOverride);
    }
}
