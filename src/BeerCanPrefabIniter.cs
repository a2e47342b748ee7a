/*
 * Holds one can variant's settings; GetPrefab supplies the can prefab to spawn and Init passes the
 * settings to the spawned BeerCanController.Setup.
 */
using UnityEngine;
using LanlaLin;

/// <summary>
/// Inits the prefab of a BeerCan that has a different main material.
/// </summary>
public class BeerCanPrefabIniter : MonoBehaviourPrefabIniter
{
    [SerializeField]
    private BeerCanController prefab;
    [SerializeField]
    private Material mainMaterial;
    [SerializeField]
    private WorldItemData worldItemDataOverride;

    [SerializeField]
    private Color fluidPFXColor = Color.clear;
    [SerializeField]
    private WorldItemData fluidWorldItemDataOverride;

    public override MonoBehaviour GetPrefab()
    {
        return prefab;
    }

    public override void Init(MonoBehaviour spawnedPrefab)
    {
        // A non-BeerCanController instance makes spawn null and Setup throw.
        BeerCanController spawn = spawnedPrefab as BeerCanController;
        spawn.Setup(mainMaterial, worldItemDataOverride, fluidPFXColor, fluidWorldItemDataOverride);
    }
}
