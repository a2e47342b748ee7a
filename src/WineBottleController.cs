/*
 * Extends the beer bottle setup with one flag, which it passes on to its wine quip controller so
 * that grabbing the bottle can raise an event.
 */
using UnityEngine;
using LanlaLin;

public class WineBottleController : BeerBottleController
{
    [SerializeField]
    private WineQuipController wineQuipController;

    public void Setup(Material mainMaterial, GameObject shatterPrefab, WorldItemData worldItemData, Color fluidPFXcolor, WorldItemData fluidWorldItemData, bool isQuipWine)
    {
        base.Setup(mainMaterial, shatterPrefab, worldItemData, fluidPFXcolor, fluidWorldItemData);

        wineQuipController.Setup(isQuipWine);
    }
}
