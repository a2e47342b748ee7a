/*
 * Drives one spawned Youseeks, which mirrors the player's head and hands across a mirror plane
 * halfway between the player and itself. Awake plays a random spawning voice line with a matching
 * head animation and keeps the headset ungrabbable until that line ends. It also builds one
 * mirrored hand per player hand. LateUpdate follows the player's head every frame until the
 * optional lifespan runs out. Death can come from the lifespan, a hurt target being hit, an
 * invalid spawn zone or scene, or the player teleporting out of a valid zone. It plays the death
 * effects, notifies listeners such as the box, and destroys the object later.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Teleportation;

public class YouseeksController : MonoBehaviour
{
    [SerializeField] private Transform head;
    [SerializeField] GameObject youseeksHandPrefab;
    [SerializeField] Transform handRoot;
    [SerializeField] Transform mirrorTransform;

    [Header("Death Options")]
    [SerializeField] private bool useLifespan;
    [SerializeField] float lifeSpan = 10.0f;

    [SerializeField] List<HurtTarget> hurtTargets;
    [SerializeField] ParticleSystem deathParticle;

    [SerializeField] GrabbableItem grabbableHeadset;

    [SerializeField] AttachablePoint[] attachPointsToDetachOnDeath;

    [Header("Spawn Options")]
    [SerializeField] UniqueObjectData[] validPlayerTeleportZones;
    [SerializeField] string[] validYouseeksScenes;

    [Header("Audio")]
    [SerializeField] AudioSourceHelper deathLorvevelAudioSource;
    [SerializeField] AudioClip[] explosionClip;
    [SerializeField] AudioSourceHelper voiceLorvevelAudioSource;
    [SerializeField] AudioClip[] spawningVoiceClip;

    /// <summary>
    /// Parent of the player's HMD head transform; its position is projected to the floor to place
    /// the mirror.
    /// </summary>
    Transform playerHeadSource;

    private List<YouseeksHandController> youseeksHandControllers;
    public List<YouseeksHandController> YouseeksHandControllers
    {
        get { return youseeksHandControllers; }
    }

    private float timer;
    private bool isDead;

    [SerializeField]
    YouseeksHeadController youseeksHeadController;
    public YouseeksHeadController Head
    {
        get { return youseeksHeadController; }
    }

    [SerializeField]
    Animator headAnimator;

    [Header("Head Collider Config")]
    [SerializeField]
    SphereCollider headCollider;

    [SerializeField]
    float noObjectInHandSize = 0.25f;
    [SerializeField]
    float objectInHandSize = 0.15f;

    public Action<YouseeksController> OnYouseeksDeath;

    /// <summary>
    /// Tracks the HMD pause events; while true, LateUpdate neither advances the lifespan timer nor
    /// updates the head.
    /// </summary>
    bool paused = false;
    public bool Paused
    {
        get { return paused; }
    }

    #region MonoBehaviour
    void OnEnable()
    {
        foreach (HurtTarget ht in hurtTargets)
        {
            ht.OnTargetHit += OnHurtTargetHit;
        }
        grabbableHeadset.OnGrabbed += HeadsetGrabbed;
        GlobalStorage.Instance.TeleportationController.OnTeleport += OnPlayerTeleported;
        StartCoroutine(AsyncDestroyIfInvalidSpawn());
        var hmd = LanlaLinStorage.Instance.MasterHMDAndInputController;
        if (hmd != null)
        {
            hmd.OnPaused += Hmd_OnPaused;
            hmd.OnUnpaused += Hmd_OnUnpaused;
        }
    }

    private void Hmd_OnUnpaused(MasterHMDAndInputController obj)
    {
        paused = false;
    }

    private void Hmd_OnPaused(MasterHMDAndInputController obj)
    {
        paused = true;
    }

    void OnDisable()
    {
        foreach (HurtTarget ht in hurtTargets)
        {
            ht.OnTargetHit -= OnHurtTargetHit;
        }

        grabbableHeadset.OnGrabbed -= HeadsetGrabbed;
        if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null)
        {
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= OnPlayerTeleported;
        }
        if(LanlaLinStorage.no_instantiate_instance != null)
        {
            var hmd = LanlaLinStorage.no_instantiate_instance.MasterHMDAndInputController;
            if (hmd != null)
            {
                hmd.OnPaused -= Hmd_OnPaused;
                hmd.OnUnpaused -= Hmd_OnUnpaused;
            }
        }
    }

    void Awake()
    {
        playerHeadSource = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform.parent;

        // The integer Random.Range excludes its upper bound, so any index into the clip array can
        // be picked.
        AudioClip voice = spawningVoiceClip[UnityEngine.Random.Range(0, spawningVoiceClip.Length)];

        youseeksHeadController.ToggleHeadsetGrabable(false);
        // Both this callback and SpawningComplete fire after the voice clip's length, so the
        // headset becomes grabbable when spawning ends.
        TimeManager.Invoke( new TimeManager.DelegateTimeComplete(ResetYouseeksHeadsetGrabbable), voice.length);

        voiceLorvevelAudioSource.Play(voice);
        // Plays the head animation state with the same name as the chosen voice clip.
        headAnimator.Play(voice.name);

        TimeManager.Invoke(new TimeManager.DelegateTimeComplete(SpawningComplete), voice.length);

        // Example: player head at (0, 1.7, 0) and Youseeks at (2, 0, 0) gives source (0, 0, 0);
        // the mirror is placed at (1, 0, 0) and turned to face the source.
        Vector3 source = playerHeadSource.position + Vector3.down * playerHeadSource.position.y;

        mirrorTransform.position = Vector3.Lerp(source, this.transform.position, 0.5f);
        mirrorTransform.LookAt(source);

        youseeksHandControllers = new List<YouseeksHandController>();
        // Each mirrored hand is tied to the player hand with the same index and shares this mirror
        // and head controller.
        for (int i = 0; i < LanlaLinStorage.Instance.MasterHMDAndInputController.Hands.Count; ++i)
        {
            GameObject yhand = Instantiate(youseeksHandPrefab, this.transform.position, this.transform.rotation) as GameObject;
            YouseeksHandController info = yhand.GetComponent<YouseeksHandController>();
            if (info != null)
            {
                youseeksHandControllers.Add(info);

                youseeksHandControllers[i].transform.SetParent(handRoot);
                youseeksHandControllers[i].SetPlayerHandReference(LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[i]);
                youseeksHandControllers[i].SetMirrorTransform(mirrorTransform);
                youseeksHandControllers[i].SetHeadController(youseeksHeadController);
            }
            else
            {
                Debug.LogError("Youseeks hand prefab requires a YouseeksHandController!");
            }
        }
    }

    void LateUpdate()
    {
        if (paused) return;
        // Time spent paused is not counted, so the lifespan measures unpaused time only.
        timer += Time.deltaTime;
        // Once the lifespan has elapsed, the head stops following the player even after death.
        if (useLifespan && timer >= lifeSpan)
        {
            if (!isDead)
            {
                Death();
            }
        }
        else
        {
            UpdateHead();
        }
    }

    void UpdateHead()
    {
        // Running in LateUpdate lets the head read the player's head pose after every Update of
        // the frame.
        MimicTransform.Mimic(playerHeadSource, mirrorTransform, head, mirrorTransform, true);
    } 
    #endregion

    private void SpawningComplete()
    {
        youseeksHeadController.IsSpawning = false;
    }

    void OnHurtTargetHit(float damage, Vector3 hitPoint, DamageInstigator instigator = null)
    {
        Death();
    }

    private IEnumerator AsyncDestroyIfInvalidSpawn()
    {
        //wait 1 frame for zone to update
        yield return null;

        if (!IsYouseeksSpawnValid())
        {
            Death();
        }
    }

    private bool IsYouseeksSpawnValid()
    {
        // Both checks must pass; an empty zone list or scene list makes every spawn invalid, so
        // the Youseeks dies one frame after being enabled.
        return IsPlayerInValidZone() && IsYouseeksInValidZone();
    }

    private bool IsPlayerInValidZone()
    {
        for (int i = 0; i < validPlayerTeleportZones.Length; ++i)
        {
            if (GlobalStorage.Instance.TeleportationController.CurrentZone.UniqueObjectData == validPlayerTeleportZones[i])
            {
                return true;
            }
        }

        return false;
    }

    private bool IsYouseeksInValidZone()
    {
        string thisSceneName = this.GetSceneController().SceneName;
        for (int i = 0; i < validYouseeksScenes.Length; ++i)
        {
            if (thisSceneName == validYouseeksScenes[i])
            {
                return true;
            }
        }

        return false;
    }

    void OnPlayerTeleported(TeleportZone to, TeleportZone from)
    {
        // Only the player's zone is rechecked after a teleport; the scene check runs just once,
        // after spawning.
        if (!IsPlayerInValidZone())
        {
            Death();
        }
    }

    public void Death()
    {
        // Death can be triggered from several sources, so the flag makes later calls do nothing.
        if (isDead) return;
        for (int i = 0; i < youseeksHandControllers.Count; ++i)
        {
            if (youseeksHandControllers[i] != null)
                youseeksHandControllers[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < attachPointsToDetachOnDeath.Length; ++i)
        {
            // Only the first attached item on each listed point is detached.
            if (attachPointsToDetachOnDeath[i].NumAttachedItems > 0)
            {
                attachPointsToDetachOnDeath[i].GetAttachedObject(0).Detach(false, false);
            }
        }

        head.gameObject.SetActive(false);
        deathParticle.transform.position = head.transform.position;
        deathParticle.Play();
        deathLorvevelAudioSource.Clip = explosionClip[UnityEngine.Random.Range(0, explosionClip.Length)];
        deathLorvevelAudioSource.Pitch = UnityEngine.Random.Range(0.8f, 1.1f);
        deathLorvevelAudioSource.Play();

        // Listeners, such as the box's YouseeksDeath, run before isDead is set and before the
        // world event is raised.
        if (OnYouseeksDeath != null)
        {
            OnYouseeksDeath(this);
        }

        isDead = true;
        WorldEventsManager.Instance.EventOccurredNoItem("YOUSEEKS_KILLED");
        // The object is removed five seconds later; until then the particle and explosion sound
        // started above keep going.
        Destroy(gameObject, 5);
    }

    private void HeadsetGrabbed(GrabbableItem item)
    {
    }

    IEnumerator WaitAndGrabHeadset()
    {
        yield return new WaitForEndOfFrame();
        if (grabbableHeadset.CurrInteractableHand != null)
        {
            grabbableHeadset.CurrInteractableHand.TryRelease(true, true);
        }
        Death();
    }

    public void ResetMirror()
    {
        // Called by the box after each player teleport, this moves the mirror to the new halfway
        // point between the player and the Youseeks.
        Vector3 source = playerHeadSource.position + Vector3.down * playerHeadSource.position.y;

        mirrorTransform.position = Vector3.Lerp(source, this.transform.position, 0.5f);
        mirrorTransform.LookAt(source);
    }

    private void ResetYouseeksHeadsetGrabbable()
    {
        youseeksHeadController.ToggleHeadsetGrabable(true);
    }

    public void UpdateHeadColliderSize()
    {
        bool collisionNoGrap = false;
        if (youseeksHandControllers != null)
        {
            for (int i = 0; i < youseeksHandControllers.Count; ++i)
            {
                if (youseeksHandControllers[i] && youseeksHandControllers[i].myInteractionController &&
                    youseeksHandControllers[i].myInteractionController.CurrGrabbedItem != null)
                {
                    collisionNoGrap = true;
                }
            }
        }

        // With the defaults, the head collider radius is 0.15 while any mirrored hand holds an
        // item and 0.25 otherwise.
        headCollider.radius = collisionNoGrap ? objectInHandSize : noObjectInHandSize;
    }

    public void SetHandObject(GameObject newHandObject)
    {
        newHandObject.SetActive(true);
        // The clone is made after reactivation, so it also starts active; the first hand gets the
        // original and the second gets the clone, which needs at least two hand controllers.
        GameObject youseeksHandObject1 = GameObject.Instantiate<GameObject>(newHandObject);
        youseeksHandControllers[0].SetHandObject(newHandObject);
        youseeksHandControllers[1].SetHandObject(youseeksHandObject1);
    }
}
