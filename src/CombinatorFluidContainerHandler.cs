/*
 * Copies the primary container and fills it with particles of a fluid taken from the secondary
 * ingredient.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorFluidContainerHandler : CombinatorCombinationHandler {

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        GameObject instantiatedObject = GameObject.Instantiate(ingredientInfo.primaryGameObject);
        ParticleCollectionZone particleZone = instantiatedObject.GetComponentInChildren<ParticleCollectionZone>(true);
        FluidContainerController containerController = instantiatedObject.GetComponentInChildren<FluidContainerController>();
        WorldItemData fluidData = ingredientInfo.secondaryWorldItemData;

        GravityDispensingItem gravityDispenser = ingredientInfo.secondaryGameObject.GetComponentInChildren<GravityDispensingItem>();
        FluidContainerController fluidContainer = ingredientInfo.secondaryGameObject.GetComponentInChildren<FluidContainerController>();
        // The fluid is the secondary's dispensed fluid if it has a dispenser, else its container's
        // majority fluid when it holds any, else the secondary's own item data.
        if (gravityDispenser != null) {
            fluidData = gravityDispenser.FluidToDispense;
        } else if (fluidContainer != null && fluidContainer.FluidFullPercent > 0f) {
            fluidData = fluidContainer.CurrMajorityFluidData;
        }

        if (particleZone != null) {
            // Fills to 90% of the copy's total volume; a volume of 2 gives 1.8. The container
            // controller is read only when a collection zone exists.
            particleZone.ApplyParticleQuantity(fluidData, containerController.TotalContainerVolume * 0.9f, 50f);
        }

        return instantiatedObject;
    }
}
