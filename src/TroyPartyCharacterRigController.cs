/*
 * Controls one party character that can be toasted. RaiseDrink opens a cheers window halfway
 * through the raise animation. If the expected item enters the cheers zone during that window, the
 * rig plays a clink, reports an ACTIVATED event, notifies the manager module and plays the
 * drink-after-cheers clip. TakeDrinkNoCheers closes the window and plays the other drink clip.
 * Each rig registers with the manager while enabled, and Setup places the character model under
 * characterRoot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class TroyPartyCharacterRigController : MonoBehaviour {

    [SerializeField]
    private Transform characterRoot;
    [SerializeField]
    private Animation mainAnimation;

    [SerializeField]
    private AnimationClip raiseBeerClip;
    [SerializeField]
    private AnimationClip drinkAfterCheersClip;
    [SerializeField]
    private AnimationClip drinkNoCheersClip;

    [SerializeField]
    private AudioClip beerClinkAudio;


    [SerializeField]
    private WorldItem myWorldItem;
    [SerializeField]
    private RigidbodyEnterExitTriggerEvents cheersZone;
    [SerializeField]
    private WorldItemData cheersItemExpected;

    private bool canBeCheersed = false;

    [SerializeField]
    private UniqueObjectData troyManagerRef;

    private BrainControlledModule_TroyManager managerModule;

    /// <summary>
    /// Looked up on first use, so OnEnable can reach the manager without any earlier setup.
    /// </summary>
    private BrainControlledModule_TroyManager ManagerModule {
        get {
            if (managerModule == null) {
                managerModule = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<BrainControlledModule_TroyManager>(troyManagerRef);
            }
            return managerModule;
        }
    }

    private void OnEnable() {
        cheersZone.OnRigidbodyEnterTrigger += ItemEnteredCheerZone;
        this.ManagerModule.RegisterPartyCharRig(this);
    }

    private void OnDisable() {
        cheersZone.OnRigidbodyEnterTrigger -= ItemEnteredCheerZone;
        this.ManagerModule.UnregisterPartyCharRig(this);
    }

    public void RaiseDrink() {
        StartCoroutine(RaiseDrinkAsync());
    }

    private IEnumerator RaiseDrinkAsync() {
        mainAnimation.clip = raiseBeerClip;
        mainAnimation.Play();
        // Example: a 2 s raise clip opens the cheers window after 1 s.
        yield return new WaitForSeconds(raiseBeerClip.length / 2.0f);
        canBeCheersed = true;
    }

    public void TakeDrinkNoCheers() {
        canBeCheersed = false;
        mainAnimation.clip = drinkNoCheersClip;
        mainAnimation.Play();
    }

    private void ItemEnteredCheerZone(Rigidbody obj) {
        if (!canBeCheersed)
            return;

        WorldItem wi = obj.GetComponent<WorldItem>();
        if(wi != null && wi.Data == cheersItemExpected) {
            AudioManager.Instance.Play(beerClinkAudio, obj.transform.position);


            // The window closes before the manager is notified, so one raised drink accepts only
            // one cheers.
            canBeCheersed = false;

            WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "ACTIVATED");
            ManagerModule.PartyCharsDrink(this);

            mainAnimation.clip = drinkAfterCheersClip;
            mainAnimation.Play();
        }
    }

    /// <summary>
    /// Spawns the visual character under characterRoot with zeroed local position and rotation and
    /// unit scale. When the prefab is a spawner, its last spawned object is reparented instead of
    /// the spawner itself.
    /// </summary>
    public void Setup(GameObject characterPrefab) {
        GameObject spawned = GameObject.Instantiate(characterPrefab);
        BasePrefabSpawner bps = spawned.GetComponent<BasePrefabSpawner>();
        if (bps != null) { // if its a spawner, use the object it spawned
            spawned = bps.LastSpawnedPrefabGO;
        }

        spawned.transform.SetParent(characterRoot, false);
        spawned.transform.localPosition = Vector3.zero;
        spawned.transform.localRotation = Quaternion.identity;
        spawned.transform.localScale = Vector3.one;
    }
}
