/*
 * Copies the secondary ingredient at double size. Attached items are set back to unit scale after
 * the frame ends, enlarged food is reported as a world event, bites already taken on the source
 * are replayed, and limited grab joints on the copy are reset.
 */
using LanlaLin;
using System.Collections;
using UnityEngine;

public class CombinatorEnlargedItemHandler : CombinatorCombinationHandler {

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        float enlargementAmount = 2f;

        GameObject instantiatedObject = GameObject.Instantiate(ingredientInfo.secondaryGameObject);
        // Sets scale to 2 outright, so an item with a non-unit scale is not doubled from its own
        // size.
        instantiatedObject.transform.localScale = Vector3.one * enlargementAmount;

        AttachablePoint[] attachPoints = instantiatedObject.GetComponentsInChildren<AttachablePoint>();
        // The coroutine runs on this handler, not on the copy.
        StartCoroutine(WaitAndUnscaleAttachedItems(attachPoints));

        if (instantiatedObject.GetComponentInChildren<EdibleItem>() != null) {
            WorldEventsManager.Instance.EventOccurredNoItem("FOOD_ENLARGED");
        }

        EdibleItem editibleItem = ingredientInfo.secondaryGameObject.GetComponentInChildren<EdibleItem>();
        EdibleItem newEdibleItem = instantiatedObject.GetComponentInChildren<EdibleItem>();
        if (newEdibleItem && editibleItem) {
            // Repeating the source's bite count keeps an eaten item looking eaten; null is passed
            // for each bite.
            for(int i = 0; i < editibleItem.NumBitesTaken; i++) {
                newEdibleItem.TakeBite(null);
            }
        }

        LimitedIndirectGrabbableController[] limitedIndirects = instantiatedObject.GetComponentsInChildren<LimitedIndirectGrabbableController>();
        for(int i = 0; i < limitedIndirects.Length; i++) {
            // Joints are reset after the scale change.
            limitedIndirects[i].ResetJoint();
        }

        return instantiatedObject;
    }

    // We don't want to scale attached items
    private IEnumerator WaitAndUnscaleAttachedItems(AttachablePoint[] attachPoints) {

        if (attachPoints.Length == 0) {
            yield break;
        }

        // Wait till the scale has been applied
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < attachPoints.Length; i++) {
            // Only the first attached object at each occupied point is reset to unit local scale.
            if (attachPoints[i].IsOccupied) {
                attachPoints[i].GetAttachedObject(0).transform.localScale = Vector3.one;
            }
        }
    }
}
