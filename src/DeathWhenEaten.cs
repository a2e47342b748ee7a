/*
 * Starts a delayed death when this item is fully eaten by a head whose item data is in
 * validWorldItems. A youseeks head calls the Death method of its YouseeksController; any other
 * listed head calls DeathController's PlayerDeath. The handler unsubscribes and clears its
 * reference before acting, so one item causes at most one death.
 */
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;

public class DeathWhenEaten : MonoBehaviour {


    private EdibleItem edibleItem;

    [SerializeField]
    private float delay;
    [SerializeField]
    private List<WorldItemData> validWorldItems;
    [SerializeField]
    private WorldItemData youseeks;

    private void OnEnable()
    {
        edibleItem = GetComponent<EdibleItem>();
        if (edibleItem != null)
        {
            edibleItem.OnFullyConsumed += OnFullyConsumed;
        }
             
    }
    private void OnDisable()
    {
        if (edibleItem != null)
        {
            edibleItem.OnFullyConsumed -= OnFullyConsumed;
        }
    }

    void OnFullyConsumed(EdibleItem item, MouthController mouthController)
    {
        // A head not in the list eats it with no effect, and the item stays armed for another
        // eater.
        if (validWorldItems.Contains(mouthController.HeadController.WorldItem.Data))
        {
            edibleItem.OnFullyConsumed -= OnFullyConsumed;
            // Clearing the reference also stops OnDisable from unsubscribing a second time.
            edibleItem = null;
            if (mouthController.HeadController.WorldItem.Data == youseeks)
            {
                TimeManager.Invoke(mouthController.GetComponent<YouseeksHeadController>().YouseeksController.Death, delay);
            }
            else
            {
                TimeManager.Invoke(DeathController.Instance.PlayerDeath, delay);
            }
        }
    }
}
