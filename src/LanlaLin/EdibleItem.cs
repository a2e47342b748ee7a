/*
 * Tracks bites taken from an edible item, changes which bite-stage object is visible, and passes
 * each bite on to registered child edible items. TakeBite first finds the largest number of
 * remaining bites among this item and all its descendants. Only items holding at least that many
 * then take a bite, so the fullest pieces are eaten first. A bite that leaves bites remaining
 * turns the held item toward the mouth and raises OnBiteTaken and a world event. The final bite
 * releases or detaches the item, destroys it or disables this component, then raises
 * OnFullyConsumed.
 */
using System;
using System.Collections.Generic;

namespace LanlaLin {
  using UnityEngine;

  public class EdibleItem : CustomItem {

    /// <summary>
    /// Outcome of a bite call; NoBite also covers items that are already fully eaten or that were
    /// skipped for having too few bites left.
    /// </summary>
    public enum BiteResultType {
      NoBite,
      BiteTaken,
      ItemConsumed
    }

    public event Action<EdibleItem, MouthController> OnBiteTaken;
    public event Action<EdibleItem, MouthController> OnFullyConsumed;

    [SerializeField]
    HighlightableMeshController highlightableMeshController;

    [SerializeField]
    int totalNumOfBites;

    [SerializeField]
    GameObject[] biteProgression;

    [SerializeField]
    bool destroyWhenEaten = true;

    /// <summary>
    /// Starts at zero and rises by one per bite; it never goes past totalNumOfBites.
    /// </summary>
    int numBitesTaken;
    /// <summary>
    /// Child items get every bite request this item gets, with the same minimum; AddChildEdibleItem
    /// keeps the list free of duplicates.
    /// </summary>
    List<EdibleItem> edibleChildren = new List<EdibleItem>();

    public int NumBitesTaken { get { return numBitesTaken; } }
    public bool IsFullyConsumed { get { return numBitesTaken >= totalNumOfBites; } }

    public int NumOfBitesRemaining { get { return totalNumOfBites - numBitesTaken; } }

    public void AddChildEdibleItem(EdibleItem childItem) {
      if (!edibleChildren.Contains(childItem))
        edibleChildren.Add(childItem);
    }

    public void RemoveChildEdibleItem(EdibleItem childItem) {
      edibleChildren.Remove(childItem);
    }


    /// <summary>
    /// Returns the largest remaining-bites count over this item and all its descendants, found by
    /// recursion. Example: self with 2 left, a child with 3 and a grandchild with 1 gives 3.
    /// </summary>
    public int GetHighestNumberOfBitesRemaining() {
      int highestEdibleNum = NumOfBitesRemaining;

      if (edibleChildren != null && edibleChildren.Count > 0) {
        int currNum;
        for (int i = 0; i < edibleChildren.Count; i++) {
          currNum = edibleChildren[i].GetHighestNumberOfBitesRemaining();
          if (currNum > highestEdibleNum)
            highestEdibleNum = currNum;
        }
      }

      return highestEdibleNum;
    }

    /// <summary>
    /// Shows the bite stage for the starting count of zero, so only the first progression object is
    /// active at start.
    /// </summary>
    public override void Awake() {
      base.Awake();

      UpdateArtBasedOnNumberOfBitesTaken();
    }

    /// <summary>
    /// Example: self has 2 bites left and a child has 3, so the minimum is 3. Self is skipped, only
    /// the child takes a bite, and the call returns BiteTaken.
    /// </summary>
    public BiteResultType TakeBite(MouthController mouthController) {
      return TakeBiteWithMinNumberOfBitesRemaining(GetHighestNumberOfBitesRemaining(), mouthController);
    }

    /// <summary>
    /// Bites this item if it has at least the given number of bites remaining, then recurses into
    /// the children with the same threshold.
    /// </summary>
    public BiteResultType TakeBiteWithMinNumberOfBitesRemaining(int minNumberOfBitesRemainingForBite, MouthController mouthController) {

      BiteResultType result = BiteResultType.NoBite;

      // An item that is already fully consumed returns at once, so its children are not asked to
      // bite.
      if (numBitesTaken >= totalNumOfBites)
        return BiteResultType.NoBite;

      if (NumOfBitesRemaining >= minNumberOfBitesRemainingForBite) {

        numBitesTaken++;
        UpdateArtBasedOnNumberOfBitesTaken();

        // Bites remain, so the item stays in play and stays in hand.
        if (numBitesTaken < totalNumOfBites) {

          if (this.PickupableItem.IsCurrInHand) {
            // The negated offset points from the item to the mouth, so the item is turned to face
            // the mouth.
            Quaternion targetOrientation = Quaternion.LookRotation( - (this.transform.position - mouthController.transform.position).normalized);
            this.PickupableItem.CurrInteractableHand.ReorientCurrItemInHand(this.transform.position, targetOrientation);

            Debug.Log("Reorient item in hand");
          }

          if (OnBiteTaken != null)
            OnBiteTaken.Invoke(this, mouthController);


          // Fire off world event
          if (pickupableItem != null && pickupableItem.InteractableItem.WorldItemData != null) {
            WorldEventsManager.Instance.EventOccurredSingleItem(pickupableItem.InteractableItem.WorldItemData, "BITE_TAKEN");
          }

          result = BiteResultType.BiteTaken;

        } else {

          // On the last bite the item is released from the hand and detached from anything it is
          // attached to before it is destroyed.
          if (destroyWhenEaten) {

            if (this.PickupableItem.CurrInteractableHand != null)
              this.PickupableItem.CurrInteractableHand.ManuallyReleaseJoint();

            AttachableItem attachableItem = this.gameObject.GetComponent<AttachableItem>();
            if (attachableItem != null && attachableItem.CurrentlyAttachedTo != null)
              attachableItem.Detach();

            Destroy(this.gameObject, .001f);

          } else {
            // Keeps the object in the scene but stops this component.
            this.enabled = false;
          }


          if (OnFullyConsumed != null)
            OnFullyConsumed.Invoke(this, mouthController);


          result = BiteResultType.ItemConsumed;
        }


      }

      // A child's bite turns a NoBite into BiteTaken, and this item's own BiteTaken or
      // ItemConsumed result is never overwritten. A child being fully consumed does not change the
      // result.
      if (edibleChildren != null && edibleChildren.Count > 0) {
        BiteResultType childResult = BiteResultType.NoBite;
        for (int i = 0; i < edibleChildren.Count; i++) {
          childResult = edibleChildren[i].TakeBiteWithMinNumberOfBitesRemaining(minNumberOfBitesRemainingForBite, mouthController);

          if (result == BiteResultType.NoBite && childResult == BiteResultType.BiteTaken && childResult != BiteResultType.ItemConsumed) {
            result = BiteResultType.BiteTaken;
          }

        }
      }

      return result;

    }

    /// <summary>
    /// Activates the progression object at index numBitesTaken and deactivates all the others; once
    /// the count reaches the array length, none stay active. Example: with three stages, after one
    /// bite only index 1 is shown.
    /// </summary>
    private void UpdateArtBasedOnNumberOfBitesTaken() {

      // The other-hand collider ignoring is cleared before objects are toggled and applied again
      // afterwards, so it matches the stage that is now active.
      if (this.PickupableItem.CurrInteractableHand != null)
        this.PickupableItem.CurrInteractableHand.UnIgnoreOtherHandGrabbleCollidersAndClearInOtherHand();

      if (biteProgression.Length > numBitesTaken && biteProgression[numBitesTaken] != null)
        biteProgression[numBitesTaken].SetActive(true);

      for (int i = 0; i < biteProgression.Length; i++) {
        if (i != numBitesTaken && biteProgression[i] != null) {
          biteProgression[i].SetActive(false);
        }
      }

      // Refreshes the highlight meshes so they match the newly active stage.
      if (highlightableMeshController != null)
        highlightableMeshController.ForceRefreshMeshes();


      if (this.PickupableItem.CurrInteractableHand != null)
        this.PickupableItem.CurrInteractableHand.PhysicsIgnoreGrabbableInTheOtherHand();

    }

    

   



  }
}
