/*
 * Aims one aim system at the player's head and turns another toward the player's head, a
 * character's head, or nothing, chosen by a string. It can also deactivate its own object.
 */
using UnityEngine;
using LanlaLin;

public class MortyAnimationEventController : MonoBehaviour
{
    [SerializeField]
    private AimSystem point, lookSystem;
    [SerializeField]
    private UniqueObjectData rickData;

    private const string player = "PLAYER", none = "NONE", rick = "RICK";

    public void TurnOffSelf ()
    {
        gameObject.SetActive(false);
    }

    public void PointAtPlayer()
    {
        point.SetTarget(LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform);
    }

    public void StopPointingAtPlayer()
    {
        point.SetTarget(null);
    }

    public void GazeAt(string s)
    {
        // Gives case-insensitive access to LookAt; for example, "rick" becomes "RICK".
        LookAt(s.ToUpper());
    }

    public void LookAt(string s)
    {
        // Matching is exact and case-sensitive. Any unrecognized string, such as lower-case
        // "none", clears the target just as NONE does.
        switch (s)
        {
            case player:
                lookSystem.SetTarget(LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform);
                break;
            case rick:
                // Finds the object registered for rickData and aims at the head part listed by its
                // CharacterPartsListing.
                lookSystem.SetTarget(UniqueObjectManager.Instance.GetObjectByUniqueObjectData(rickData).GetComponent<CharacterPartsListing>().GetPart(CharacterPartID.Head));
                break;
            case none:
                lookSystem.SetTarget(null);
                break;
            default:
                lookSystem.SetTarget(null);
                break;
        }
    }
}
