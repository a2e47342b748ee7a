/*
 * Base component for combination handlers; the default builds nothing and returns null.
 */
using UnityEngine;

public class CombinatorCombinationHandler : MonoBehaviour {

    public virtual GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        return null;
    }
}
