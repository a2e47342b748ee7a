/*
 * Manages a set of spawned rooms. Initialize spawns one fresh room per spawner, hides them all and
 * resets the age counter, and LoadRoom or LoadRoomInstantly then activates one room at a time
 * through DoRoomSwitch. LoadRoomAsync dims the lights, shrinks the outgoing room, counts an age
 * label toward the requested age, switches rooms, grows the new one and restores the lights. Room
 * data is keyed by UniqueObjectData in roomLookup, and recycling tracking follows the current
 * room. Other members handle party crowds and drink rigs, clipboard text, saving the score and
 * waiting for a raised hand.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Brain;
using LanlaLin.Audio;
using TMPro;


public class BrainControlledModule_TroyManager : BrainControlledModule
{
    /// <summary>
    /// SetTroyMachineCompleted compares the stored total of years across runs against this value.
    /// </summary>
    const int ACHIEVEMENT_AGE = 1000;
    /// <summary>
    /// Update raises this once per frame for every hand at or above head height, but only while
    /// something is subscribed.
    /// </summary>
    public event Action<HandController> OnHandRaised;

    [Header("Scene")]
    [SerializeField] Transform roomSpawnersRoot;
    [SerializeField] Transform roomInstancesRoot;
    [SerializeField] Light[] sceneLights;
    /// <summary>
    /// Start captures each light's intensity here. SetLightIntensity scales from these values, so
    /// Start must run before any fade.
    /// </summary>
    float[] defaultIntensities;

    [Header("Recycling")]
    [SerializeField] ItemRecyclingManager troyRecyclingManager;
    [SerializeField] TroyRoomImportantItemsList[] importantItemsLists;

    [Header("Transitions")]
    [SerializeField] TextMeshPro intersceneLabel;
    /// <summary>
    /// Start captures the label's rest position here. The age ticker jitters the label around it
    /// and then puts it back.
    /// </summary>
    Vector3 defaultLabelPos;
    [SerializeField] AudioClip transitionSound;
    [SerializeField] AudioClip intersceneTickSound;
    /// <summary>
    /// Number of age steps between tick sounds. With 3, a sound plays on every third step.
    /// </summary>
    [SerializeField] int ticksPerAudioPlay = 3;
    int ageYears;
    int ageMonths;
    public int AgeYears { get { return ageYears; } }
    public int AgeMonths { get { return ageMonths; } }

    [SerializeField] UniqueObjectData scalablePersistentObjectsRoot;
    /// <summary>
    /// SetVisualScale scales these objects together with whichever room it is given.
    /// </summary>
    TroyRoomInfo scalablePersistentObjects; // these get shrunk when we shrink stuff

    [Header("Misc")]
    [SerializeField] UniqueObjectData doctorDeathClipboardControllerRef;
    [SerializeField] UniqueObjectData party_popularCrowdRef;
    [SerializeField] UniqueObjectData party_unpopularCrowdRef;
    /// <summary>
    /// BuildFreshSetOfRooms fills this lookup. Any UniqueObjectData passed to LoadRoom or
    /// LoadRoomInstantly must be a key here, or the indexer throws KeyNotFoundException.
    /// </summary>
    Dictionary<UniqueObjectData, TroyRoomInfo> roomLookup = new Dictionary<UniqueObjectData, TroyRoomInfo>();
    UniqueObject currentRoom;
    /// <summary>
    /// DoRoomSwitch sets this to the room it activated. LoadRoomAsync shrinks this room before a
    /// switch and grows it after. ResetMisc clears it, so the first load skips the shrink.
    /// </summary>
    UniqueObjectData lastLoadedRoom;
    List<BrainControlledModule_Voice> registeredCutoutCharacterVoices = new List<BrainControlledModule_Voice>();
    public UniqueObject CurrentRoom { get { return currentRoom; } }

    List<TroyPartyCharacterRigController> registeredPartyCharRigs = new List<TroyPartyCharacterRigController>();
    List<GameObject> spawnedRoomInstances = new List<GameObject>();

    void Start ()
    {
        defaultIntensities = new float[sceneLights.Length];
        for (int i = 0; i < sceneLights.Length; i++)
        {
            defaultIntensities[i] = sceneLights[i].intensity;
        }
        defaultLabelPos = intersceneLabel.transform.position;

        // The transforms to scale are gathered once here, so objects added under the root later
        // are never scaled.
        scalablePersistentObjects = new TroyRoomInfo(UniqueObjectManager.Instance.GetObjectByUniqueObjectData(scalablePersistentObjectsRoot));
    }

    public void Initialize(BrainEffectInstance requestingEffect)
    {
        // Lights start off, and LoadRoom or ForceFadeIn brings them back up.
        SetLightIntensity(0);

        // Rebuilding destroys any earlier instances first, so repeated Initialize calls do not
        // pile up rooms.
        BuildFreshSetOfRooms();
        DeactivateAllRooms();
        ResetMisc();

        Complete(requestingEffect);
    }

    public void Cleanup(BrainEffectInstance requestingEffect)
    {
        CleanupExistingRooms();
        ResetMisc();

        Complete(requestingEffect);
    }

    void ResetMisc()
    {
        troyRecyclingManager.StopTrackingAllEntries();
        lastLoadedRoom = null;

        intersceneLabel.text = string.Empty;
        intersceneLabel.gameObject.SetActive(false);

        ageYears = 0;
        // Every run starts the age ticker from 0 years 8 months.
        ageMonths = 8;
    }

    void SetRecyclingState(UniqueObjectData room, bool isTracking)
    {
        // Every list whose RoomID matches is handled, so one room's items may be spread over
        // several lists.
        for (int i = 0; i < importantItemsLists.Length; i++)
        {
            if (importantItemsLists[i].RoomID == room)
            {
                for (int j = 0; j < importantItemsLists[i].ImportantWorldItemsWithin.Length; j++)
                {
                    if (isTracking)
                    {
                        troyRecyclingManager.StartTrackingEntryContainingWorldItem(importantItemsLists[i].ImportantWorldItemsWithin[j], false);
                    }
                    else
                    {
                        troyRecyclingManager.StopTrackingEntryContainingWorldItem(importantItemsLists[i].ImportantWorldItemsWithin[j]);
                    }
                }
            }
        }
    }

    void Update()
    {
        // monitor if the hand is raised...don't bother doing this check unless there's a subscriber
        if (OnHandRaised != null)
        {
            // A hand counts as raised when its world height is at or above the headset's height.
            Transform hmdTrans = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform;

            for (int i = 0; i < LanlaLinStorage.Instance.MasterHMDAndInputController.Hands.Count; i++)
            {
                HandController hand = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[i];

                if (hand != null)
                {
                    if (hand.transform.position.y >= hmdTrans.position.y)
                    {
                        // This is checked again for each hand because a handler may unsubscribe
                        // itself, as BrainCallback_RaiseHand does. That can leave the event null
                        // before the next hand is checked.
                        if (OnHandRaised != null)
                        {
                            OnHandRaised(hand);
                        }
                    }
                }
            }
        }
    }

    //
    // Room Management
    //

    void CleanupExistingRooms()
    {
        for (int i = 0; i < spawnedRoomInstances.Count; i++)
        {
            // Unity defers Destroy until the end of the frame, so these rooms still exist for the
            // rest of this frame.
            GameObject.Destroy(spawnedRoomInstances[i]);
        }

        spawnedRoomInstances.Clear();

        roomLookup.Clear();
    }

    void BuildFreshSetOfRooms()
    {
        CleanupExistingRooms();

        // Every direct child of roomSpawnersRoot must carry a GameObjectPrefabSpawner, otherwise
        // spawner is null on the next line.
        foreach (Transform child in roomSpawnersRoot)
        {
            GameObjectPrefabSpawner spawner = child.GetComponent<GameObjectPrefabSpawner>();

            GameObject spawnedGO = spawner.SpawnPrefab();
            // Passing true keeps the spawned room's world position while moving it under
            // roomInstancesRoot.
            spawnedGO.transform.SetParent(roomInstancesRoot, true);
            spawnedRoomInstances.Add(spawnedGO);

            UniqueObject uniqueObject = spawnedGO.GetComponent<UniqueObject>();
            // A second room with the same UniqueObjectData replaces the earlier entry in the
            // lookup, while both instances stay in spawnedRoomInstances.
            roomLookup[uniqueObject.UniqueObjectData] = new TroyRoomInfo(uniqueObject); 
        }
    }

    void DeactivateAllRooms()
    {
        for (int i = 0; i < spawnedRoomInstances.Count; i++)
        {
            spawnedRoomInstances[i].SetActive(false);
        }
    }

    public void LoadRoom(BrainEffectInstance requestingEffect, UniqueObjectData roomUniqueObject, int troysAgeYears, int troysAgeMonths)
    {
        StartCoroutine(LoadRoomAsync(requestingEffect, roomUniqueObject, troysAgeYears, troysAgeMonths));
    }

    /// <summary>
    /// Complete is called right after the room switch, so the requesting effect finishes before the
    /// new room has grown and the lights are back up.
    /// </summary>
    IEnumerator LoadRoomAsync(BrainEffectInstance requestingEffect, UniqueObjectData roomUniqueObject, int troysAgeYears, int troysAgeMonths)
    {
        AudioManager.Instance.Play(transitionSound, intersceneLabel.transform.position);

        float t = 0;
        while (t <= 1.0f)
        {
            // t grows by frame time, so the lights dim from full to off over about one second.
            SetLightIntensity(1.0f - t);
            t += Time.deltaTime;
            yield return null;
        }

        // The loop exits with t just past 1, so intensity is set to exactly zero here.
        SetLightIntensity(0);

        SilenceAllCutoutCharacters();

        // Held items are released before the room they came from is shrunk and hidden.
        EmptyOutHands();

        if(lastLoadedRoom != null)
        {
            t = 0;
            while (t <= 1.0f)
            {
                SetVisualScale(lastLoadedRoom, 1.0f - t);
                // The factor of 5 makes the shrink take about 0.2 seconds.
                t += Time.deltaTime * 5.0f;
                yield return null;
            }

            SetVisualScale(lastLoadedRoom, 0);
            roomLookup[lastLoadedRoom].UniqueObject.gameObject.SetActive(false);
        }

        intersceneLabel.transform.position = defaultLabelPos;
        intersceneLabel.gameObject.SetActive(true);
        int ticks = 0;
        // Each 0.05 s step moves months and years one unit toward their targets independently.
        // From 0 years 8 months to 2 years 3 months, months fall from 8 to 3 in five steps while
        // years rise from 0 to 2 in the first two. The loop therefore runs five steps, about a
        // quarter second.
        while(ageMonths != troysAgeMonths || ageYears != troysAgeYears)
        {
            if(ageMonths < troysAgeMonths)
            {
                ageMonths++;
            }
            if (ageMonths > troysAgeMonths)
            {
                ageMonths--;
            }
            if (ageYears < troysAgeYears)
            {
                ageYears++;
            }
            if (ageYears > troysAgeYears)
            {
                ageYears--;
            }

            // The singular is used only for exactly 1, for example "1 year, 3 months old".
            intersceneLabel.text = ageYears.ToString() + " " + (ageYears == 1 ? "year, " : "years, ") + ageMonths.ToString() + " " + (ageMonths == 1 ? "month old" : "months old");
            intersceneLabel.transform.position = defaultLabelPos + Vector3.up * UnityEngine.Random.Range(-0.02f, 0.02f);

            ticks++;
            if (ticks >= ticksPerAudioPlay)
            {
                AudioManager.Instance.Play(intersceneTickSound, intersceneLabel.transform.position, UnityEngine.Random.Range(0.6f, 7f), UnityEngine.Random.Range(0.9f, 1.1f));
                // Subtracting keeps any leftover count. With ticksPerAudioPlay at 3, the sound
                // plays on steps 3, 6, 9 and so on.
                ticks -= ticksPerAudioPlay;
            }
            yield return new WaitForSeconds(0.05f);
        }

        intersceneLabel.transform.position = defaultLabelPos;

        // The final age stays on screen for two seconds before the switch.
        yield return new WaitForSeconds(2);

        intersceneLabel.gameObject.SetActive(false);
        AudioManager.Instance.Play(transitionSound, intersceneLabel.transform.position);

        yield return new WaitForSeconds(0.1f);

        DoRoomSwitch(roomUniqueObject);
        Complete(requestingEffect);

        // lastLoadedRoom now names the room just switched to, because DoRoomSwitch set it.
        if (lastLoadedRoom != null)
        {
            t = 0;
            while (t <= 1.0f)
            {
                SetVisualScale(lastLoadedRoom, t);
                // The factor of 10 grows the new room over about 0.1 seconds.
                t += Time.deltaTime * 10f;
                yield return null;
            }

            SetVisualScale(lastLoadedRoom, 1.0f);
        }

        t = 0;
        while (t <= 1.0f)
        {
            SetLightIntensity(t);
            t += Time.deltaTime;
            yield return null;
        }

        SetLightIntensity(1.0f);
    }

    public void ForceFadeIn(BrainEffectInstance requestingEffect, float length)
    {
        StartCoroutine(ForceFadeInAsync(requestingEffect, length));
    }

    IEnumerator ForceFadeInAsync(BrainEffectInstance requestingEffect, float length)
    {
        float t = 0;
        while (t <= length)
        {
            // Intensity is elapsed time over length. With a length of 2 and 0.5 s elapsed, the
            // lights are at 25 percent.
            SetLightIntensity(t/length);
            t += Time.deltaTime;
            yield return null;
        }
        // The last loop step leaves intensity just under full, so full is set explicitly before
        // completing.
        SetLightIntensity(1.0f);
        Complete(requestingEffect);
    }

    public void ForceFadeOut(BrainEffectInstance requestingEffect, float length)
    {
        StartCoroutine(ForceFadeOutAsync(requestingEffect, length));
    }

    IEnumerator ForceFadeOutAsync(BrainEffectInstance requestingEffect, float length)
    {
        float t = 0;
        while (t <= length)
        {
            SetLightIntensity(1.0f - (t / length));
            t += Time.deltaTime;
            yield return null;
        }
        SetLightIntensity(0);
        Complete(requestingEffect);
    }

    public void LoadRoomInstantly(BrainEffectInstance requestingEffect, UniqueObjectData roomUniqueObject)
    {
        DoRoomSwitch(roomUniqueObject);
        // Scale 1 is set because the room and the persistent objects may have been left at zero by
        // an earlier LoadRoomAsync.
        SetVisualScale(roomUniqueObject, 1.0f);
        Complete(requestingEffect);
    }

    void SetVisualScale(UniqueObjectData roomUniqueObject, float s)
    {
        // Each scale is relative to the transform's local scale recorded when its TroyRoomInfo was
        // built, so 0 hides it and 1 restores it.
        roomLookup[roomUniqueObject].SetScaleFactor(s);

        scalablePersistentObjects.SetScaleFactor(s);
    }

    void DoRoomSwitch(UniqueObjectData roomDataToLoad)
    {
        SilenceAllCutoutCharacters();

        if (currentRoom != null)
        {
            // Tracking stops for the outgoing room's important items before it is hidden, and
            // starts for the incoming room further down.
            SetRecyclingState(currentRoom.UniqueObjectData, false);

            EmptyOutHands();

            currentRoom.gameObject.SetActive(false);
        }

        UniqueObject room = roomLookup[roomDataToLoad].UniqueObject;
        // In Unity, a room object destroyed after the lookup was built compares equal to null,
        // which leads to the error branch.
        if (room != null)
        {
            currentRoom = room;

            room.gameObject.SetActive(true);

            lastLoadedRoom = roomDataToLoad;

            SetRecyclingState(roomDataToLoad, true);
        }
        else
        {
            Debug.LogError("Couldn't find Troy room: " + roomDataToLoad.UniqueName);
            currentRoom = null;
        }
    }

    void SilenceAllCutoutCharacters()
    {
        for (int i = 0; i < registeredCutoutCharacterVoices.Count; i++)
        {
            if(registeredCutoutCharacterVoices[i] != null)
            {
                // Called without a requesting effect.
                registeredCutoutCharacterVoices[i].ShutUp(null);
            }
        }
    }

    void EmptyOutHands()
    {
        for (int i = 0; i < LanlaLinStorage.Instance.MasterHMDAndInputController.Hands.Count; i++)
        {
            HandController hand = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[i];
            // Only hands that are holding something are asked to release it.
            if (hand.InteractionHandController.CurrGrabbedItem != null)
            {
                hand.InteractionHandController.TryRelease(true, true);
            }
        }
    }

    void SetLightIntensity(float perc)
    {
        for (int i = 0; i < sceneLights.Length; i++)
        {
            // perc multiplies each light's own default, so 1 restores the Start values and 0 turns
            // every light off.
            sceneLights[i].intensity = defaultIntensities[i] * perc;
        }
    }

    public void SetTroyMachineCompleted(BrainEffectInstance requestingEffect, UniqueObjectData troyMachineUniqueObjectData)
    {
        UniqueObjectManager.Instance.GetComponentByUniqueObjectData<TroyMachineController>(troyMachineUniqueObjectData).SetSpinnerReadyToDispense();

        // ageYears is the age the ticker last reached.
        AnalyticsManager.CustomEvent("Troy", "Score", ageYears.ToString());
        // This adds the run's years to the stored total. For example, a stored 990 plus 15 gives
        // 1005, which meets ACHIEVEMENT_AGE.
        GlobalStorage.Instance.GameStateData.SetYearsInTroy(GlobalStorage.Instance.GameStateData.YearsInTroy + ageYears);
        GameStateController.SaveState();

        if(GlobalStorage.Instance.GameStateData.YearsInTroy >= ACHIEVEMENT_AGE)
        {
            AchievementManager.CompleteAchievement(AchievementData.AchievementID.Troy1000Years);
        }
        
        Complete(requestingEffect);
    }

    //
    // Parties
    //

    public void SetPopularityLevel(BrainEffectInstance requestingEffect, bool isPopular)
    {
        // Exactly one of the two crowds is active after this call.
        UniqueObjectManager.Instance.GetObjectByUniqueObjectData(party_popularCrowdRef).gameObject.SetActive(isPopular);
        UniqueObjectManager.Instance.GetObjectByUniqueObjectData(party_unpopularCrowdRef).gameObject.SetActive(!isPopular);

        Complete(requestingEffect);
    }

    public void RegisterCutoutCharacterVoiceModule(BrainControlledModule_Voice voice)
    {
        // Duplicates are ignored, so a module registered twice is silenced once.
        if (!registeredCutoutCharacterVoices.Contains(voice))
        {
            registeredCutoutCharacterVoices.Add(voice);
        }
    }

    public void UnregisterCutoutCharacterVoiceModule(BrainControlledModule_Voice voice)
    {
        if (registeredCutoutCharacterVoices.Contains(voice))
        {
            registeredCutoutCharacterVoices.Remove(voice);
        }
    }

    public void RegisterPartyCharRig(TroyPartyCharacterRigController rig)
    {
        if (!registeredPartyCharRigs.Contains(rig))
        {
            registeredPartyCharRigs.Add(rig);
        }
    }

    public void UnregisterPartyCharRig(TroyPartyCharacterRigController rig)
    {
        if (registeredPartyCharRigs.Contains(rig))
        {
            registeredPartyCharRigs.Remove(rig);
        }
    }

    public void PartyCharsRaiseDrinks(BrainEffectInstance requestingEffect)
    {
        for (int i = 0; i < registeredPartyCharRigs.Count; i++)
        {
            registeredPartyCharRigs[i].RaiseDrink();
        }

        Complete(requestingEffect);
    }

    /// <summary>
    /// When a character follows through with raising the drink
    /// </summary>
    public void PartyCharsDrink(TroyPartyCharacterRigController drinkInitiator)
    {
        for (int i = 0; i < registeredPartyCharRigs.Count; i++)
        {
            // The initiator is skipped, and every other registered rig drinks.
            if(registeredPartyCharRigs[i] != drinkInitiator)
            {
                registeredPartyCharRigs[i].TakeDrinkNoCheers();
            }
        }
    }

    //
    // Doctor's Death
    //

    public void SetDeathClipboardText(BrainEffectInstance requestingEffect, string text)
    {
        TroyDoctorDeathClipboardController controller = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<TroyDoctorDeathClipboardController>(doctorDeathClipboardControllerRef);

        controller.SetText(text);

        Complete(requestingEffect);
    }

    //
    // Callbacks
    //

    public void WaitUntilHandIsRaised(BrainEffectInstance requestingEffect)
    {
        // The callback subscribes to OnHandRaised, so Update starts checking hands from here until
        // the first raised hand completes the effect.
        BrainCallback callback = new BrainCallback_RaiseHand(requestingEffect, AutoUnregisterCallbackAndComplete, _isHandRaised: true, _module: this);
        RegisterCallback(callback);
    }
}

/// <summary>
/// Holds a room object and the original local scales of its mesh-rendered transforms, so the room
/// can be scaled up and down as a unit.
/// </summary>
public class TroyRoomInfo
{
    UniqueObject uniqueObject;
    Transform[] transformsToScale;
    Vector3[] originalScales;

    public TroyRoomInfo(UniqueObject roomUniqueObj)
    {
        uniqueObject = roomUniqueObj;

        MeshRenderer[] rends = roomUniqueObj.gameObject.GetComponentsInChildren<MeshRenderer>();
        List<Transform> transes = new List<Transform>();
        for (int i = 0; i < rends.Length; i++)
        {
            // GetComponentInParent also checks this transform, so any renderer on or under a
            // Rigidbody is left out of scaling.
            if(rends[i].transform.GetComponentInParent<Rigidbody>() == null)
            {
                transes.Add(rends[i].transform);
            }
        }
        transformsToScale = transes.ToArray();
        originalScales = new Vector3[transformsToScale.Length];
        for (int i = 0; i < transformsToScale.Length; i++)
        {
            originalScales[i] = transformsToScale[i].localScale;
        }
    }

    public UniqueObject UniqueObject { get { return uniqueObject; } }

    public void SetScaleFactor(float perc)
    {
        for (int i = 0; i < transformsToScale.Length; i++)
        {
            // Scales are set from the stored originals rather than compounded, so repeated calls
            // never drift.
            transformsToScale[i].localScale = originalScales[i] * perc;
        }
    }
}

/// <summary>
/// Completes an effect when the manager reports a raised hand. It subscribes in its constructor and
/// unsubscribes on the first report or on Cancel.
/// </summary>
public class BrainCallback_RaiseHand : BrainCallback
{
    bool isHandRaised;
    BrainControlledModule_TroyManager module;

    public BrainCallback_RaiseHand(BrainEffectInstance requestingEffect, Action<BrainEffectInstance> completeDelegate, bool _isHandRaised, BrainControlledModule_TroyManager _module) : base(requestingEffect, completeDelegate)
    {
        isHandRaised = _isHandRaised;
        module = _module;

        if (isHandRaised)
        {
            module.OnHandRaised += Module_OnHandRaised;
        }
        else
        {
            // With false, nothing subscribes, so this callback never completes.
            Debug.LogError("callback for hand lowered not yet supported");
        }
    }

    void Module_OnHandRaised(HandController obj)
    {
        // Unsubscribing first makes the callback fire only once, even if both hands are raised in
        // the same frame.
        module.OnHandRaised -= Module_OnHandRaised;
        completeDelegate(requestingEffect);
    }

    public override void Cancel()
    {
        module.OnHandRaised -= Module_OnHandRaised;
    }
}

/// <summary>
/// Inspector-set pairing of a room with the world items whose recycling is tracked while that room
/// is current.
/// </summary>
[System.Serializable]
public class TroyRoomImportantItemsList
{
    [SerializeField] UniqueObjectData roomID;
    [SerializeField] WorldItemData[] importantWorldItemsWithin;

    public UniqueObjectData RoomID { get { return roomID; } }
    public WorldItemData[] ImportantWorldItemsWithin { get { return importantWorldItemsWithin; } }
}
