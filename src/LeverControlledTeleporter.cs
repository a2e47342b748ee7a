/*
 * Teleports the player when a lever locks at its configured end. It reports the activation, drops
 * forbidden held items, optionally activates a target scene first, waits, teleports to the zone
 * found from teleportToData and then deactivates an optional scene. isTeleporting blocks a second
 * pull until that sequence finishes, and SetTeleportingEnabled can block pulls from outside; a
 * blocked pull plays the fail effects instead. The lever is always tweened back after locking. On
 * player death an optional scene is also deactivated.
 */
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.SceneManagement;
using LanlaLin.Teleportation;
using System;
using System.Collections;
using UnityEngine;

public class LeverControlledTeleporter : MonoBehaviour
{
    [SerializeField]
    private GrabbableHinge lever;

    [SerializeField]
    private UniqueObjectData teleportToData;

    [SerializeField]
    private bool doSceneUnloadOnPlayerDeath;

    [SerializeField]
    private bool useUpperLimit = false;

    [SerializeField]
    private WorldItem myWorldItem;

    [Header("Fail Settings")]
    [SerializeField]
    private ParticleSystem[] failPFX;
    [SerializeField]
    private AudioClip failAudioClip;
    [SerializeField]
    private MeshRenderer leverLight;
    [SerializeField]
    private Material leverLightEnabled;
    [SerializeField]
    private Material leverLightDisabled;

    public event Action<LeverControlledTeleporter> OnLeverActivated;

    [SerializeField]
    private string sceneToLoad = string.Empty;

    [SerializeField]
    private string sceneToUnload = string.Empty;

    [SerializeField]
    private float teleportDelay = 1.0f;

    private bool isTeleporting;
    /// <summary>
    /// Set through SetTeleportingEnabled; while false, every non-initial pull plays the fail
    /// effects.
    /// </summary>
    private bool isTeleportingEnabled = true;
    private bool isDeathEventAttached = false;

    [SerializeField]
    private WorldItemData[] forbiddenItems;

    private void OnEnable()
    {
        // useUpperLimit must read the same here as in OnDisable, so that the same lock event is
        // detached.
        if (useUpperLimit)
        {
            lever.OnUpperLocked += LeverActivated;
        }
        else
        {
            lever.OnLowerLocked += LeverActivated;
        }

        TryToAttachDeathEvent();
    }

    /// <summary>
    /// Called from both OnEnable and Start because DeathController.Instance may still be null
    /// during OnEnable; the flag stops a double subscription.
    /// </summary>
    private void TryToAttachDeathEvent()
    {
        if (!isDeathEventAttached && DeathController.Instance != null)
        {
            DeathController.Instance.OnDeath += PlayerDied;
            isDeathEventAttached = true;
        }
    }

    private void OnDisable()
    {
        if (useUpperLimit)
        {
            lever.OnUpperLocked -= LeverActivated;
        }
        else
        {
            lever.OnLowerLocked -= LeverActivated;
        }

        if (isDeathEventAttached)
        {
            if (DeathController.Instance != null)
            {
                DeathController.Instance.OnDeath -= PlayerDied;
            }

            isDeathEventAttached = false;
        }
    }

    private void Start()
    {
        TryToAttachDeathEvent();
    }

    private void PlayerDied()
    {
        // Runs only when the flag is set and a scene name is given; a scene that is not activated
        // is left alone.
        if (doSceneUnloadOnPlayerDeath && sceneToUnload != string.Empty)
        {
            SceneController unloadSceneCont = GlobalStorage.Instance.MultiSceneController.GetSceneController(sceneToUnload);
            if (unloadSceneCont.IsActivated)
            {
                unloadSceneCont.BeginDelayedDeactivation(); // Begin delayed and nice unload
            }
        }
    }

    private void LeverActivated(GrabbableHinge hinge, bool isInitial)
    {
        // Initial lock events trigger neither the teleport nor the fail effects, but the lever is
        // still tweened back below.
        if (!isInitial)
        {
            if (!isTeleporting && isTeleportingEnabled)
            {
                WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "ACTIVATED");

                if (OnLeverActivated != null)
                {
                    OnLeverActivated(this);
                }

                BeginTeleportingPlayer();
            }
            else
            {
                for (int i = 0; i < failPFX.Length; i++)
                {
                    failPFX[i].Play();
                }

                if (failAudioClip != null)
                {
                    AudioManager.Instance.Play(failAudioClip, this.transform.position);
                }
            }
        }

        // Sends the lever to the end opposite the one that triggered it, so it can be pulled
        // again.
        float goalVal = useUpperLimit ? (0f) : (1f);
        lever.TweenToNormalizedAxisValue(goalVal, 0.2f, 0.5f, GoEaseType.BackEaseOut, false);
    }

    private void BeginTeleportingPlayer()
    {
        isTeleporting = true;
        DropForbiddenItems();
        // Player teleporting stays off from here until FinishTeleportingPlayerAsync turns it back
        // on after the delay.
        GlobalStorage.Instance.TeleportationController.CanTeleport = false;

        if (sceneToLoad == string.Empty)
        {
            StartCoroutine(FinishTeleportingPlayerAsync());
        }
        else
        {
            SceneController sceneCon = GlobalStorage.Instance.MultiSceneController.GetSceneController(sceneToLoad);
            if (sceneCon.IsActivated)
            {
                StartCoroutine(FinishTeleportingPlayerAsync());
            }
            else
            {
                // When the scene is not yet active, the finish step waits for its activation
                // event.
                sceneCon.OnActivationComplete += SceneController_OnActivationComplete;
                sceneCon.BeginDelayedActivation(); // Begin delayed and nice load
            }
        }
    }

    private void SceneController_OnActivationComplete(SceneController sceneController)
    {
        // Detaches itself so that later activations of the same scene do not start another
        // teleport.
        sceneController.OnActivationComplete -= SceneController_OnActivationComplete;
        StartCoroutine(FinishTeleportingPlayerAsync());
    }

    private IEnumerator FinishTeleportingPlayerAsync()
    {
        yield return new WaitForSeconds(teleportDelay);

        // Turned back on before the Teleport call, which the coroutine waits on before requesting
        // the unload.
        GlobalStorage.Instance.TeleportationController.CanTeleport = true;

        TeleportZone toZone = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<TeleportZone>(teleportToData);
        yield return GlobalStorage.Instance.TeleportationController.Teleport(toZone);
        if (sceneToUnload != string.Empty)
        {
            SceneController unloadSceneCont = GlobalStorage.Instance.MultiSceneController.GetSceneController(sceneToUnload);
            if (unloadSceneCont.IsActivated)
            {
                unloadSceneCont.BeginDelayedDeactivation();
            }
        }

        // Cleared only after the teleport and the unload request, so the lever stays blocked until
        // then; clearing it also ends DisableGrabForAFewFramesWhileShrinking.
        isTeleporting = false;
    }

    public void SetTeleportingEnabled(bool enabled)
    {
        isTeleportingEnabled = enabled;

        if (isTeleportingEnabled)
        {
            leverLight.material = leverLightEnabled;
        }
        else
        {
            leverLight.material = leverLightDisabled;
        }
    }

    private void DropForbiddenItems()
    {
        // Checks each hand against each forbidden item; a match is released and its grab component
        // is disabled for the rest of the teleport.
        for (int fi = 0; fi < forbiddenItems.Length; fi++)
        {
            for (int i = 0; i < LanlaLinStorage.Instance.MasterHMDAndInputController.Hands.Count; i++)
            {
                InteractionHandController ihc = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[i].InteractionHandController;
                GrabbableItem grab = ihc.CurrGrabbedItem;
                if (grab != null &&
                    ihc.CurrGrabbedItem.InteractableItem.WorldItemData == forbiddenItems[fi])
                {
                    Debug.Log("trying to release forbidden item: " + forbiddenItems[fi].name);
                    ihc.TryRelease(true, true);
                    StartCoroutine(DisableGrabForAFewFramesWhileShrinking(grab));
                }
            }
        }
    }

    private IEnumerator DisableGrabForAFewFramesWhileShrinking(GrabbableItem grab)
    {
        // Disabling happens one frame after the release, and the item stays ungrabbable while
        // isTeleporting is true.
        yield return null;
        grab.enabled = false;

        while (isTeleporting)
        {
            yield return null;
        }

        grab.enabled = true;
        yield break;
    }
}
