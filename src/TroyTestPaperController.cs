/*
 * Counts pencil marks on a test paper across its mark zones. Once numberOfMarksToAllow is reached,
 * it stops listening to every zone and reports one ACTIVATED event for the configured item.
 */
using UnityEngine;
using LanlaLin;

public class TroyTestPaperController : MonoBehaviour {

    [SerializeField]
    private int numberOfMarksToAllow;
    [SerializeField]
    private WorldItem worldItemToActivateWhenAllMarked;
    [SerializeField]
    private TroyPaperMarkZone[] markZones;

    private int numMarked;
    private bool isFullyMarked;

    private void Awake() {
        for (int i = 0; i < markZones.Length; i++) {
            markZones[i].EnableWhenMarked.SetActive(false);
        }
    }

    /// <summary>
    /// Zones are subscribed only while marks remain, so with a limit of 0 or less no zone listens.
    /// </summary>
    private void OnEnable() {
        if(numMarked < numberOfMarksToAllow) {
            for(int i = 0; i < markZones.Length; i ++) {
                markZones[i].RegisterEvents();
                markZones[i].OnMarked += PaperMarked;
            }
        }
    }

    private void OnDisable() {
        for (int i = 0; i < markZones.Length; i++) {
            markZones[i].UnregisterEvents();
            markZones[i].OnMarked -= PaperMarked;
        }
    }

    private void PaperMarked(TroyPaperMarkZone obj) {
        numMarked++;
        // Example: with a limit of 2 and four zones, the second mark unsubscribes all four, so no
        // further zone can be marked.
        if (numMarked >= numberOfMarksToAllow) {

            for (int i = 0; i < markZones.Length; i++) {
                markZones[i].UnregisterEvents();
                markZones[i].OnMarked -= PaperMarked;
            }

            // isFullyMarked limits the event to a single firing.
            if (!isFullyMarked) {
                isFullyMarked = true;
                if (worldItemToActivateWhenAllMarked != null) {
                    WorldEventsManager.Instance.EventOccurredSingleItem(worldItemToActivateWhenAllMarked.Data, "ACTIVATED");
                }
            }
        }
    }
}
