using LanlaLin;
using UnityEngine;

// The clogged-toilet puzzle: pushing the plunger to its lower lock enough times clears the clog and
// brings up the megaseed. Skipping clears the clog without the megaseed.
public class ToiletController : MonoBehaviour
{
    [SerializeField]
    private GrabbableSlider plunger;
    [SerializeField]
    private int plungesToUnclog = 3;
    [SerializeField]
    private GameObject megaseed;
    [SerializeField]
    private WorldItemData toiletData;

    private int plunges;
    private bool unclogged;

    private void OnEnable()
    {
        plunger.OnLowerLocked += PlungerLowerLocked;
    }

    private void OnDisable()
    {
        plunger.OnLowerLocked -= PlungerLowerLocked;
    }

    private void PlungerLowerLocked(GrabbableSlider slider, bool isInitial)
    {
        if (isInitial || unclogged)
        {
            return;
        }
        plunges++;
        WorldEventsManager.Instance.EventOccurredSingleItem(toiletData, WorldEvents.USED);
        if (plunges >= plungesToUnclog)
        {
            Unclog(true);
            WorldEventsManager.Instance.EventOccurredSingleItem(toiletData, WorldEvents.ACTIVATED);
        }
    }

    public void SkipPlungerAndMegaseed()
    {
        Unclog(false);
    }

    private void Unclog(bool showMegaseed)
    {
        unclogged = true;
        megaseed.SetActive(showMegaseed);
    }
}
