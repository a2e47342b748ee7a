using LanlaLin;
using UnityEngine;

public class CombinatorOmegaDetergentHandler : CombinatorCombinationHandler
{

    [SerializeField]
    private GameObject resultObject;

    [SerializeField]
    private CombinatorPsychedelicHandler psychedelicHandler;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator)
    {
        GameObject returnObj = null;
        GameObject containerObj = ingredientInfo.secondaryGameObject;
        // A gravity dispenser is checked first, then a container holding fluid. An empty container
        // or any other item falls through to the psychedelic handler.
        GravityDispensingItem gravityDispenser = containerObj.GetComponentInChildren<GravityDispensingItem>();
        if (gravityDispenser != null) //if its a gravity dispenser, return the omega detergent.
        {
            Debug.Log("Gravity dispenser found");
            returnObj = Instantiate(resultObject);
        }
        else //if its not a gravity dispenser, check its a fluid container with fluid.
        {
            FluidContainerController fluidContainer = containerObj.GetComponentInChildren<FluidContainerController>();
            if (fluidContainer != null)
            {
                Debug.Log("Fluid container found");
                if (fluidContainer.FluidFullPercent > 0)
                {
                    Debug.Log("Has fluid");
                    returnObj = Instantiate(resultObject);
                }
            }
        }
        
        //if neither of the above, default back to making psychedelic.
        if (returnObj == null)
        {
            // Needs psychedelicHandler assigned. Its result, possibly null, is returned as is.
            returnObj = psychedelicHandler.HandleCombination(ingredientInfo, combinator);
        }
        return returnObj;
    }
}
