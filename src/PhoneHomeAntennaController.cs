/*
 * Decides, one frame after being enabled, whether this combined item counts as an antenna, and if
 * so enables its AttachableItem. The check reads the combination histories kept by
 * CombinatedItemController components on this object and its children. It needs a satellite dish
 * among the secondary items, and an allowed outcome material whose last place in a history comes
 * after every disallowed one. The index helpers return last positions, with -1 for not found, so
 * that these orderings can be compared.
 */
using UnityEngine;
using System.Collections;
using LanlaLin;

public class PhoneHomeAntennaController : MonoBehaviour
{
    [SerializeField] private AttachableItem attachableItem;
    [SerializeField] private WorldItemData[] satelliteDishDatas;
    [SerializeField] private CombinatorOutcomeData[] handledItemOutcomeDatas;
    [SerializeField] private CombinatorOutcomeData[] disallowedOutcomeMaterials;
    [SerializeField] private CombinatorOutcomeData[] allowedOutcomeMaterials;

    private void OnEnable()
    {
        // Disabled until the check passes; each enable resets it and reruns the check.
        attachableItem.enabled = false;

        StartCoroutine(IsMetalAntennaAsync());
    }

    private void OnDisable()
    {
        // Stops a check still waiting for its frame if the object is disabled first.
        StopAllCoroutines();
    }

    private void OnItemAttached(CombinatedItemController combinatedObject)
    {
        CombinatedItemInfo lastItemInfo = combinatedObject.CombinationInfos[combinatedObject.CombinationInfos.Length - 1];
        for (int i = 0; i < satelliteDishDatas.Length; i++)
        {
            if (lastItemInfo.secondaryWorldItemData == satelliteDishDatas[i])
            {
                for (int j = 0; j < allowedOutcomeMaterials.Length; j++)
                {
                    if (lastItemInfo.combinationOutcomeData == allowedOutcomeMaterials[j])
                    {
                        CreateAntenna();
                    }
                }
            }
        }
    }

    //Gotta do some explict checks as it's possible it's constructed on awake of various frames, so makes checking on awake or whatever hard to manage.
    private IEnumerator IsMetalAntennaAsync()
    {
        yield return null;

        //Inside of device, so not valid?
        if (GetComponentsInParent<CombinatedItemController>().Length > 1)
        {
            // Reached when more than one CombinatedItemController sits on this object or above it,
            // since GetComponentsInParent includes the object itself.
            yield break;
        }

        // GetComponentsInChildren includes this object, and index 0 is read as the base item's
        // history.
        CombinatedItemController[] combinedItemInfos = GetComponentsInChildren<CombinatedItemController>();
        
        // Example: an allowed outcome last at index 1 and a disallowed one at 3 stops here, since
        // 1 < 3; if neither appears, both are -1 and the check goes on.
        int badStateIndex = LastIndexOfOutcomes(combinedItemInfos[0].CombinationInfos, disallowedOutcomeMaterials);
        if (LastIndexOfOutcomes(combinedItemInfos[0].CombinationInfos, allowedOutcomeMaterials) < badStateIndex)
        {
            yield break;
        }

        // With a second controller, the dish has to be in that one's history, and then either
        // history passing the allowed test is enough.
        if (combinedItemInfos.Length > 1)
        {
            Debug.Log(combinedItemInfos[1].gameObject.name, combinedItemInfos[1].gameObject);
            if (ContainsSecondaryWorldItem(combinedItemInfos[1].CombinationInfos, satelliteDishDatas))
            {
                if (LastOutcomeIsAllowed(combinedItemInfos[1].CombinationInfos, allowedOutcomeMaterials, disallowedOutcomeMaterials))
                {
                    CreateAntenna();
                }
                else if (LastOutcomeIsAllowed(combinedItemInfos[0].CombinationInfos, allowedOutcomeMaterials, disallowedOutcomeMaterials))
                {
                    CreateAntenna();
                }
            }
        }
        else
        {
            if (ContainsSecondaryWorldItem(combinedItemInfos[0].CombinationInfos, satelliteDishDatas))
            {
                if (LastOutcomeIsAllowed(combinedItemInfos[0].CombinationInfos, allowedOutcomeMaterials, disallowedOutcomeMaterials))
                {
                    CreateAntenna();
                }
            }
        }

    }

    /// <summary>
    /// Examples: allowed at 2 and disallowed at -1 pass; allowed at -1 fails whatever the
    /// disallowed index is.
    /// </summary>
    private bool LastOutcomeIsAllowed(CombinatedItemInfo[] infos, CombinatorOutcomeData[] allowed, CombinatorOutcomeData[] disallowed)
    {
        int allowedIndex = LastIndexOfOutcomes(infos, allowed);
        int diallowedIndex = LastIndexOfOutcomes(infos, disallowed);

        return (allowedIndex >= 0 && allowedIndex > diallowedIndex);
    }

    /// <summary>
    /// The highest last index over all listed outcomes, or -1 when none appears or the list is
    /// empty.
    /// </summary>
    private int LastIndexOfOutcomes(CombinatedItemInfo[] infos, CombinatorOutcomeData[] data)
    {
        int outIndex = -1;
        for (int i = 0; i < data.Length; i++)
        {
            int foundIndex = LastIndexOfOutcome(infos, data[i]);
            if (foundIndex > outIndex)
            {
                outIndex = foundIndex;
            }
        }

        return outIndex;
    }

    private int LastIndexOfOutcome(CombinatedItemInfo[] infos, CombinatorOutcomeData data)
    {
        int index = -1;
        // Scans from the end, so the first hit is the last occurrence.
        for (int i = infos.Length - 1; i >= 0; i--)
        {
            if (infos[i].combinationOutcomeData == data)
            {
                index = i;
                break;
            }
        }
        return index;
    }

    /// <summary>
    /// True as soon as any history entry's secondary item matches any listed dish data.
    /// </summary>
    private bool ContainsSecondaryWorldItem(CombinatedItemInfo[] infos, WorldItemData[] data)
    {
        for (int i = 0; i < infos.Length; i++)
        {
            for (int j = 0; j < data.Length; j++)
            {
                if (infos[i].secondaryWorldItemData == data[j])
                {
                    return true;
                }
            }
        }

        return false;
    }

    private void CreateAntenna()
    {
        Debug.Log("ANTENNA CREATED!");
        // Only ever turns the item on; OnEnable is the only place here that turns it off.
        attachableItem.enabled = true;
    }
}
