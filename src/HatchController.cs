/*
 * Runs a request hatch that accepts combined items matching the current layout and throws
 * everything else back out. Items entering the collection zone are checked against the loaded
 * requests. A match is destroyed and its polaroid queued for RequestedItemReceivedRoutine, which
 * closes the hatch, marks slots, reopens it and, on a full layout, throws the reward. Non-matches
 * join itemsToThrow, drained one per second by ThrowAllItemsAsync while the hinge is not
 * lower-locked. Locking the hinge stops throwing; unlocking resumes it. Layout loads close the
 * hatch before swapping slots.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class HatchController : MonoBehaviour
{
    [Header("Hatch Info")]
    [SerializeField] private ItemCollectionZone itemCollectionZone;
    [SerializeField] private ParticleCollectionZone fluidCollectionZone;
    [SerializeField] private WorldItem myWorldItem;
    [SerializeField] private GrabbableHinge hatchHinge;

    [Header("New Throwing")]
    [SerializeField] private Transform throwEndPoint;
    [SerializeField] private Transform throwStartPoint;

    /// <summary>
    /// Non-null while the queue drain runs; it guards against a second drain and lets the receipt
    /// routine wait for throwing to finish.
    /// </summary>
    private Coroutine throwAllItemsAsync;
    /// <summary>
    /// The single throw in progress; ThrowItem stops it before starting another, so at most one
    /// runs.
    /// </summary>
    private Coroutine throwRoutine;
    private float throwStrength = 3.5f;
    [Tooltip("Use Context Menu Item While Playing To Spawn")]
    [SerializeField] private GameObject testThrowPrefab;
    [Tooltip("Use Context Menu Item While Playing To Spawn")]
    [SerializeField] private int testPrefabSpawnCount = 5;
    /// <summary>
    /// Thrown items whose data is in this list get a success clip; all others get a reject clip.
    /// </summary>
    [SerializeField] private List<WorldItemData> rewardItemDatas = new List<WorldItemData>();
    /// <summary>
    /// Queue of items waiting to be thrown, kept inactive until their turn; the drain always works
    /// on index 0.
    /// </summary>
    private List<GameObject> itemsToThrow = new List<GameObject>();

    [Header("Audio")]
    [SerializeField] private AudioSourceHelper shredLorvevelAudioSource;
    [SerializeField] private AudioSourceHelper monsterAmbientLorvevelAudioSource;
    [SerializeField] private AudioClip[] successClips;
    [SerializeField] private AudioClip[] receiveClips;
    [SerializeField] private AudioClip[] rejectClips;
    [SerializeField] private AudioClip[] acceptClips;

    [Header("Item Request Info")]
    [SerializeField] private HatchRequestedItemLayout initialRequestedItemList;
    [SerializeField] private Transform requestPolaroidParent;
    [SerializeField] private GameObject tutorialImage;

    [Header("References")]
    [SerializeField] private GrabbableHinge[] tapeAndNitroDoors;
    [SerializeField] private float secsForNitroDoorClose;

    private HatchRequestedItemLayout currentRequestedItemList;
    private List<HatchRequestPolaroid> requestPolaroids;
    /// <summary>
    /// Polaroids for newly completed requests, flushed by RequestedItemReceivedRoutine after the
    /// hatch closes.
    /// </summary>
    private List<HatchRequestPolaroid> polaroidsToMarkComplete;
    /// <summary>
    /// Null when no receipt sequence is running; completions arriving meanwhile only add to
    /// polaroidsToMarkComplete.
    /// </summary>
    private Coroutine itemReceivedRoutine;
    private float lastTimeRecievedWater;
    /// <summary>
    /// Realtime at Start; TweenHatchTo forces sounds off during the first second after it.
    /// </summary>
    private float startTime;

    [Header("Layout Progression Hack")]
    [SerializeField] private HatchRequestedItemLayout cassetteItemLayout;
    [SerializeField] private HatchRequestedItemLayout jobbotItemLayout;

    [SerializeField] private float hatchOpenCloseDuration = 0.4f;

    private enum HatchState
    {
        Close,
        Open,
    }

    private void OnEnable()
    {
        itemCollectionZone.OnItemsInCollectionAdded += ItemAddedToHatch;
        hatchHinge.OnHingeActivated += OnHingeActivated;
        hatchHinge.OnLowerLocked += HatchHinge_OnLowerLocked;
        hatchHinge.OnLowerUnlocked += HatchHinge_OnLowerUnlocked;
        fluidCollectionZone.OnParticleIsCollecting += FluidAdded;
    }

    private void OnDisable()
    {
        itemCollectionZone.OnItemsInCollectionAdded -= ItemAddedToHatch;
        hatchHinge.OnHingeActivated -= OnHingeActivated;
        hatchHinge.OnLowerLocked -= HatchHinge_OnLowerLocked;
        hatchHinge.OnLowerUnlocked -= HatchHinge_OnLowerUnlocked;
        fluidCollectionZone.OnParticleIsCollecting -= FluidAdded;
    }

    [ContextMenu("SetItemLayoutToJobbotLayout")]
    private void SetItemLayoutToJobbotLayout()
    {
        LoadRequestedItemLayout(jobbotItemLayout);
    }

    private void OnHingeActivated(GrabbableHinge obj)
    {
        WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "ACTIVATED");
    }

    private void FluidAdded(ParticleCollectionZone zone, WorldItemData fluid, float volume)
    {
        // Throttles the fluid reject sound to one per 4 seconds: fluid at t=10 plays, at t=13 is
        // silent, at t=14.1 plays again.
        if (Time.time > lastTimeRecievedWater + 4)
        {
            shredLorvevelAudioSource.Play(rejectClips[UnityEngine.Random.Range(0, rejectClips.Length)]);
            lastTimeRecievedWater = Time.time;
        }        
    }

    private void Start()
    {
        startTime = Time.realtimeSinceStartup;
        requestPolaroids = new List<HatchRequestPolaroid>();
        polaroidsToMarkComplete = new List<HatchRequestPolaroid>();

        // Only direct children carrying a HatchRequestPolaroid become slots, in child order; slot
        // i shows request i.
        for (int i = 0; i < requestPolaroidParent.childCount; i++)
        {
            HatchRequestPolaroid polaroid = requestPolaroidParent.GetChild(i).GetComponent<HatchRequestPolaroid>();
            if (polaroid != null)
            {
                requestPolaroids.Add(polaroid);
            }
        }

        if (initialRequestedItemList != null)
        {
            LoadRequestedItemLayout(initialRequestedItemList, true);
        }
    }

    public void LoadRequestedItemLayout(HatchRequestedItemLayout itemLayout, bool suppressSounds = false)
    {
        // Returns at once; currentRequestedItemList changes only after the hatch has finished
        // closing.
        StartCoroutine(LoadRequestedItemLayoutRoutine(itemLayout, suppressSounds));
    }

    private IEnumerator LoadRequestedItemLayoutRoutine(HatchRequestedItemLayout itemLayout, bool suppressSounds = false)
    {
        yield return TweenHatchTo(HatchState.Close, suppressSounds);

        for (int i = 0; i < requestPolaroids.Count; i++)
        {
            // With 3 requests and 5 slots, slots 0–2 are shown and reset and slots 3–4 are hidden.
            // A null layout hides every slot, and requests beyond the slot count get none.
            // isComplete is cleared on the layout's own request objects.
            if (itemLayout != null && i < itemLayout.requestedItemList.Length)
            {
                requestPolaroids[i].gameObject.SetActive(true);
                requestPolaroids[i].SetCompleted(false);
                itemLayout.requestedItemList[i].isComplete = false;
                requestPolaroids[i].SetRequest(itemLayout.requestedItemList[i]);
            }
            else
            {
                requestPolaroids[i].gameObject.SetActive(false);
            }
        }

        tutorialImage.SetActive(itemLayout != null ? itemLayout.showTutorialImage : false);
        // Assigned last, so items arriving while the hatch closes are still checked against the
        // previous layout.
        currentRequestedItemList = itemLayout;
    }

    private void ItemAddedToHatch(ItemCollectionZone zone, PickupableItem item)
    {
        WorldItem worldItem = item.GetComponent<WorldItem>();
        // Items without a WorldItem are neither accepted nor thrown back; they stay in the hatch.
        if (worldItem != null)
        {
            if (receiveClips.Length > 0)
            {
                shredLorvevelAudioSource.Play(receiveClips[UnityEngine.Random.Range(0, receiveClips.Length)]);
            }            

            if (!CheckCurrRequested(item.gameObject, worldItem.Data))
            {
                TryToThrowItem(item.gameObject);
            }
        }
    }

    /// <summary>
    /// Only items with a CombinatedItemController can match; their combination history is tested
    /// against each request in order, and the first that fits wins. Except removes required entries
    /// already in the history, with set semantics, so duplicates collapse. Each still-needed entry
    /// may then be cleared by a substitute whose accepted list has any item in the history. A
    /// request already complete still matches and the item is still destroyed.
    /// </summary>
    private bool CheckCurrRequested(GameObject item, WorldItemData wItem)
    {
        CombinatedItemController Combinatedcontroller = item.GetComponent<CombinatedItemController>();
        if (Combinatedcontroller == null || currentRequestedItemList == null)
        {
            return false;
        }

        List<WorldItemData> recievedList = Combinatedcontroller.GetCombinationHistory();
        for (int i = 0; i < currentRequestedItemList.requestedItemList.Length; i++)
        {
            List<WorldItemData> neededList = currentRequestedItemList.requestedItemList[i].requiredItemDatas.ToList();
            neededList = neededList.Except(recievedList).ToList();

            bool substitutionMatched = false;
            if (neededList.Count > 0)
            {
                for (int e = 0; e < neededList.Count; e++)
                {
                    for (int s = 0; s < currentRequestedItemList.requestedItemList[i].substitutes.Length; s++)
                    {
                        if (neededList[e] == currentRequestedItemList.requestedItemList[i].substitutes[s].ExpectedItem)
                        {
                            for (int a = 0; a < currentRequestedItemList.requestedItemList[i].substitutes[s].AcceptedSubsitutions.Length; a++)
                            {
                                if (recievedList.Contains(currentRequestedItemList.requestedItemList[i].substitutes[s].AcceptedSubsitutions[a]))
                                {
                                    neededList.Remove(currentRequestedItemList.requestedItemList[i].substitutes[s].ExpectedItem);
                                    // Removing shifts later entries down one, so the index is
                                    // stepped back to revisit the same position after the loop
                                    // increment.
                                    e--;
                                    substitutionMatched = true;
                                    break;
                                }
                            }
                            if (substitutionMatched == true)
                            {
                                substitutionMatched = false;
                                break;
                            }
                        }
                    }
                }
            }

            if (neededList.Count <= 0)
            {
                // Example: required {A,B}, history {A,C,D,E,F}, substitute B accepts C. B is
                // cleared by C, extras {C,D,E,F} count 4 ≤ 2+2, so it is accepted. One more extra
                // makes 5 and it is rejected.
                List<WorldItemData> extraList = recievedList.Except(currentRequestedItemList.requestedItemList[i].requiredItemDatas.ToList()).ToList();
                if (extraList.Count <= currentRequestedItemList.requestedItemList[i].requiredItemDatas.Length + 2)
                {
                    SetRequestedItemComplete(currentRequestedItemList.requestedItemList[i]);
                    WorldEventsManager.Instance.EventOccurredItemAppliedToItem(wItem, myWorldItem.Data, "ADDED_TO");
                    WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "USED");
                    Destroy(item.gameObject);
                    return true;
                }
            }
        }

        return false;
    }

    private void SetRequestedItemComplete(HatchRequestedItem requestedItem)
    {
        // Repeat completions of the same request are ignored here, so its polaroid is queued once.
        if (!requestedItem.isComplete)
        {
            requestedItem.isComplete = true;

            HatchRequestPolaroid polaroid = null;
            for (int i = 0; i < requestPolaroids.Count; i++)
            {
                // Slots are found by reference to the request object handed to SetRequest, not by
                // name.
                if (requestPolaroids[i].CurrItemRequest == requestedItem)
                {
                    polaroid = requestPolaroids[i];
                    break;
                }
            }
            if (polaroid != null)
            {
                polaroidsToMarkComplete.Add(polaroid);
                if (itemReceivedRoutine == null)
                    itemReceivedRoutine = StartCoroutine(RequestedItemReceivedRoutine());
            }
        }
    }

    /// <summary>
    /// Sequence: wait 0.4 s, close, mark every queued polaroid, wait 1 s, open. If the whole layout
    /// is done, throw the reward, wait until the queue empties, wait 1 s, close and reset progress.
    /// Otherwise play an accept clip. The routine handle is cleared before the cassette-to-jobbot
    /// switch so that load is not blocked.
    /// </summary>
    private IEnumerator RequestedItemReceivedRoutine()
    {
        yield return new WaitForSeconds(0.4f);

        yield return TweenHatchTo(HatchState.Close);

        while (polaroidsToMarkComplete.Count > 0)
        {
            polaroidsToMarkComplete[0].SetCompleted(true);
            polaroidsToMarkComplete.RemoveAt(0);
        }

        yield return new WaitForSeconds(1f);

        yield return TweenHatchTo(HatchState.Open);

        bool isCompleted = false;
        if (CheckCurrRequestedItemListComplete(currentRequestedItemList))
        {
            isCompleted = true;
            TryToThrowItem(Instantiate(currentRequestedItemList.rewardPrefab));

            yield return null;
            // Waits for the whole throw queue, including rejected items queued earlier, not only
            // the reward.
            while (throwAllItemsAsync != null)
            {
                yield return null;
            }
            yield return new WaitForSeconds(1f);
            yield return TweenHatchTo(HatchState.Close);

            // Clears completion so the same layout can be fulfilled again from scratch.
            ResetRequiredItemListProgress(currentRequestedItemList);
        }
        else
        {
            if (acceptClips.Length > 0)
            {
                shredLorvevelAudioSource.Play(acceptClips[UnityEngine.Random.Range(0, acceptClips.Length)]);
            }            
        }
        
        yield return null;
        itemReceivedRoutine = null;

        if (isCompleted == true && currentRequestedItemList.name == cassetteItemLayout.name)
        {
            LoadRequestedItemLayout(jobbotItemLayout);
        }
    }

    /// <summary>
    /// If the hinge is already locked at the target end, this returns immediately. Otherwise it
    /// tweens there, waits, and locks that end. Closing waits for the value to reach exactly 0,
    /// opening for it to reach at least 1.
    /// </summary>
    private IEnumerator TweenHatchTo(HatchState targetState, bool suppressSounds = false)
    {
        if (Time.realtimeSinceStartup - startTime <= 1f)
        {
            suppressSounds = true;
        }

        if (targetState == HatchState.Close)
        {
            if (!hatchHinge.IsLowerLocked)
            {
                hatchHinge.TweenToNormalizedAxisValue(0, hatchOpenCloseDuration, 0, GoEaseType.Linear, suppressSounds);
                while (hatchHinge.NormalizedAxisValue != 0f)
                {
                    yield return null;
                }
                hatchHinge.LockLower(false, suppressSounds);
            }
        }
        else
        {
            if (!hatchHinge.IsUpperLocked)
            {
                hatchHinge.TweenToNormalizedAxisValue(1, hatchOpenCloseDuration, 0, GoEaseType.Linear, suppressSounds);
                while (hatchHinge.NormalizedAxisValue < 1f)
                {
                    yield return null;
                }
                hatchHinge.LockUpper(false, suppressSounds);
            }
        }
    }

    private bool CheckCurrRequestedItemListComplete(HatchRequestedItemLayout itemLayout)
    {
        // An empty request list counts as complete.
        for (int i = 0; i < itemLayout.requestedItemList.Length; i++)
        {
            if (!itemLayout.requestedItemList[i].isComplete)
            {
                return false;
            }
        }
        return true;
    }

    public void ClearCurrRequestedItemList()
    {
        // Closes the hatch and hides every slot and the tutorial image; with no layout,
        // CheckCurrRequested rejects every item.
        LoadRequestedItemLayout(null);
    }

    private void ResetRequiredItemListProgress(HatchRequestedItemLayout itemLayout)
    {
        for (int i = 0; i < itemLayout.requestedItemList.Length; i++)
        {
            itemLayout.requestedItemList[i].isComplete = false;
        }

        for (int i = 0; i < requestPolaroids.Count; i++)
        {
            requestPolaroids[i].SetCompleted(false);
        }
    }

    private void HatchHinge_OnLowerUnlocked(GrabbableHinge obj)
    {
        if (LanlaLin.PlaySpaceCustomizer.Room.hasActiveConfiguration)
        {
            // Nitro/Tape doors
            if (LanlaLin.PlaySpaceCustomizer.Room.activeRoom.configuration.sizeInMeters.x < 2.5 && tapeAndNitroDoors != null)
            {
                for (int i = 0; i < tapeAndNitroDoors.Length; i++)
                {
                    if (tapeAndNitroDoors[i].gameObject.activeInHierarchy == true)
                    {
                        tapeAndNitroDoors[i].TweenToNormalizedAxisValue(1, secsForNitroDoorClose, 0, GoEaseType.Linear, false);
                    }
                }
            }
        }

        // Resumes throwing items that were queued while the hatch was locked shut.
        if (itemsToThrow.Count != 0)
        {
            if (throwAllItemsAsync == null)
            {
                throwAllItemsAsync = StartCoroutine(ThrowAllItemsAsync());
            }
        }
    }

    private void HatchHinge_OnLowerLocked(GrabbableHinge arg1, bool arg2)
    {
        // An interrupted item is not removed from the queue, because RemoveAt in the drain never
        // runs. It stays at the head and is thrown again from the start point on the next drain.
        if (throwAllItemsAsync != null)
        {
            StopCoroutine(throwAllItemsAsync);
            throwAllItemsAsync = null;
        }

        if (throwRoutine != null)
        {
            StopCoroutine(throwRoutine);
        }
    }

    [ContextMenu("AddAndThrowTestPrefab")]
    private void AddAndThrowTestPrefab()
    {
        // Instantiate copies the source's active state, so deactivating the prefab first makes
        // every clone start inactive.
        testThrowPrefab.SetActive(false);
        for (int i = 0; i < testPrefabSpawnCount; i++)
        {
            TryToThrowItem(Instantiate(testThrowPrefab));
        }
        testThrowPrefab.SetActive(true);
    }

    /// <summary>
    /// A null argument only tries to start the drain. Items already queued are not added twice. The
    /// drain starts only while the hinge is not lower-locked; otherwise OnLowerUnlocked starts it.
    /// </summary>
    public void TryToThrowItem(GameObject _newItem)
    {
        if (_newItem != null && itemsToThrow.Contains(_newItem) == false)
        {
            _newItem.SetActive(false);
            itemsToThrow.Add(_newItem);
        }

        if (throwAllItemsAsync == null && hatchHinge.IsLowerLocked == false)
        {
            throwAllItemsAsync = StartCoroutine(ThrowAllItemsAsync());
        }
    }    

    IEnumerator ThrowAllItemsAsync()
    {
        while (itemsToThrow.Count > 0)
        {
            // The 1 s wait comes before each item, so the first throw also starts a second late.
            yield return new WaitForSeconds(1);

            // Entries destroyed while waiting become null and are dropped without a throw.
            if (itemsToThrow[0] != null)
            {
                yield return ThrowItem(itemsToThrow[0]);
            }

            itemsToThrow.RemoveAt(0);
        }
        throwAllItemsAsync = null;
    }

    private Coroutine ThrowItem(GameObject _item)
    {
        if (throwRoutine != null)
            StopCoroutine(throwRoutine);
        throwRoutine = StartCoroutine(ThrowItemRoutine(_item));

        // Returned so the drain can yield on it and wait for this throw to end.
        return throwRoutine;
    }

    private IEnumerator ThrowItemRoutine(GameObject _item)
    {
        if (_item == null)
        {
            throwRoutine = null;
            yield break;
        }

        PickupableItem pickupableItem = _item.GetComponent<PickupableItem>();
        WorldItem wItem = _item.GetComponent<WorldItem>();
        Rigidbody rb = _item.GetComponent<Rigidbody>();

        // Items without a Rigidbody or PickupableItem are dropped from the queue without being
        // activated, so they stay hidden.
        if (_item == null || rb == null || pickupableItem == null)
        {
            throwRoutine = null;
            yield break;
        }

        if (wItem.Data != null && rewardItemDatas.Contains(wItem.Data))
        {
            if (successClips.Length > 0)
            {
                shredLorvevelAudioSource.Play(successClips[UnityEngine.Random.Range(0, successClips.Length)]);
            }
        }
        else
        {
            if (rejectClips.Length > 0)
            {
                shredLorvevelAudioSource.Play(rejectClips[UnityEngine.Random.Range(0, rejectClips.Length)]);
            }
        }

        _item.transform.rotation = Quaternion.identity;
        _item.transform.position = throwStartPoint.position;
        _item.SetActive(true);

        rb.isKinematic = false;
        rb.velocity = Vector3.zero;

        Rigidbody[] allRbs = _item.GetComponentsInChildren<Rigidbody>();

        float lerp = 0;
        float startTime = Time.time;
        // The target is 0.25 above the end point, so lerp reaches 1 slightly past the end point's
        // height.
        float totalDistanceBetweenStartAndEnd = Vector3.Distance(throwStartPoint.transform.position, (throwEndPoint.transform.position + new Vector3(0.0f, 0.25f, 0.0f)));

        while (_item.transform.position.y < throwEndPoint.transform.position.y)
        {
            if (_item == null || rb == null || pickupableItem == null || pickupableItem.IsCurrInHand)
            {
                break;
            }

            lerp = Vector3.Distance(rb.position, throwStartPoint.position) / totalDistanceBetweenStartAndEnd;
            // Below 85% of the distance the item rises straight up; after that it drifts sideways.
            // With strength 3.5 + 0.2 at lerp 0.9, velocity is (0.45, 1, 0) × 3.7 = (1.665, 3.7,
            // 0).
            rb.velocity = new Vector3(lerp < 0.85f ? 0.0f : lerp * 0.5f, 1f, 0) * (throwStrength + UnityEngine.Random.Range(0, 0.5f));
            rb.angularVelocity = new Vector3(0, 0, -lerp * UnityEngine.Random.Range(90f, 180f));
            for (int i = 0; i < allRbs.Length; i++)
            {
                // allRbs also contains rb; every child body gets the same velocity so attached
                // parts travel together.
                allRbs[i].velocity = rb.velocity;
            }

            if (Time.time - startTime > 8)
            {
                // After 8 s without reaching the end height, the item is hidden and re-queued at
                // the back. The drain then removes its front copy.
                _item.SetActive(false);
                itemsToThrow.Add(_item);
                break;
            }

            yield return null;

            // Checked again after the frame because the item may have been destroyed or grabbed
            // meanwhile; a grab ends the throw.
            if (_item == null || rb == null || pickupableItem == null || pickupableItem.IsCurrInHand)
            {
                break;
            }
        }

        throwRoutine = null;
    }
}
