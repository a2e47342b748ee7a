/*
 * Coordinates the shrink machine. Its own lever and the tiny scene's return lever both start a
 * teleport effect, and the teleport that follows ends it. Entering the dish zone hides chosen
 * objects, routes the remote eye and background render slices, and changes the garage light's
 * shadow settings; leaving the zone restores them. After every teleport, and whenever shrinking is
 * switched on or off, the right arm's aim target is chosen from the current zone. Awake must find
 * the return lever before OnEnable subscribes to it.
 */
using System.Linq;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Teleportation;

public class ShrinkMachineController : MonoBehaviour
{
    public const float TELEPORT_DELAY = 1f;

    [SerializeField]
    private AudioSourceHelper lorvevelAudioSource;
    [SerializeField]
    private Transform miniZone;

    [SerializeField]
    [Header("Shrink Lever")]
    private LeverControlledTeleporter shrinkLever;

    [Header("Hide On Shrink")]
    [SerializeField]
    private GameObject[] hideOnShrink;
    /// <summary>
    /// Parallel to hideOnShrink, it records which objects were active when hidden, so unhiding
    /// brings back only those.
    /// </summary>
    private bool[] hiddenOnShrink;

    [SerializeField, Header("Shadow optimization")]
    private UniqueObjectData garageLightUniqueObject;
    /// <summary>
    /// Set on the first light lookup, so the garage light's original shadow values are captured
    /// once and are not overwritten by the hide values.
    /// </summary>
    private bool hasCachedDefaultGarageSettings;
    private float originalShadowAngle;
    private float originalNearClip;
    private float originalFarClip;

    [Header("Aim System")]
    [SerializeField]
    private AimSystem rightArmAimSystem;

    [Header("Teleport Fx")]
    [SerializeField]
    private GameObject[] powerOffEffects;
    [SerializeField]
    private ParticleSystem teleportPFX;
    [SerializeField]
    private AudioClip shrinkAudioClip;

    [SerializeField]
    [Header("Datas")]
    private UniqueObjectData tinySceneControllerData;
    [SerializeField]
    private UniqueObjectData dishZoneData;
    [SerializeField]
    private UniqueObjectData[] trackableZoneDatas;
    [SerializeField]
    private RenderSliceView outerEyeView;
    [SerializeField]
    private UniqueObjectData outerSkyData;

    private LeverControlledTeleporter returnLever;

    /// <summary>
    /// Starts true; Start passes this value to the shrink lever.
    /// </summary>
    private bool shrinkEnabled = true;

    private void Awake()
    {
        TinySceneController tinySceneController = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<TinySceneController>(tinySceneControllerData);
        returnLever = tinySceneController.ReturnLever;
        hiddenOnShrink = new bool[hideOnShrink.Length];
    }

    private void OnEnable()
    {
        GlobalStorage.Instance.TeleportationController.OnTeleport += TeleportationController_OnTeleport;

        shrinkLever.OnLeverActivated += ShrinkLeverActivated;
        returnLever.OnLeverActivated += ReturnLeverActivated;
    }

    private void OnDisable()
    {
        if (GlobalStorage.no_instantiate_instance != null &&
            GlobalStorage.no_instantiate_instance.TeleportationController != null)
        {
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= TeleportationController_OnTeleport;
        }

        shrinkLever.OnLeverActivated -= ShrinkLeverActivated;
        returnLever.OnLeverActivated -= ReturnLeverActivated;
    }

    private void Start()
    {
        UpdateArmTarget();
        UpdateLeverTeleportEnabled();
    }

    private void ShrinkLeverActivated(LeverControlledTeleporter leverControlledTeleporter)
    {
        PlayTeleportPFX();
        // Shrinking also asks the player's head decoration manager to clean up; returning does
        // not.
        LanlaLinStorage.Instance.MasterHMDAndInputController.Head.GetComponent<HeadDecoManager>().CleanUp(false, true);
    }

    private void ReturnLeverActivated(LeverControlledTeleporter leverControlledTeleporter)
    {
        PlayTeleportPFX();
    }

    public void PlayTeleportPFX()
    {
        teleportPFX.gameObject.SetActive(true);
        teleportPFX.Play();
        lorvevelAudioSource.Play(shrinkAudioClip);
    }

    public void StopTeleportPFX()
    {
        // Acts only if the effect is showing, so it does nothing after a teleport that no lever
        // started.
        if (teleportPFX.gameObject.activeSelf)
        {
            teleportPFX.Stop();
            teleportPFX.gameObject.SetActive(false);
        }
    }

    private void TeleportationController_OnTeleport(TeleportZone to, TeleportZone from)
    {
        // The destination is checked first, so a teleport from the dish zone to itself takes only
        // this branch.
        if (to.UniqueObjectData == dishZoneData)
        {
            SetItemsHidden(true);

            GlobalStorage.Instance.RenderSliceManager.SetSliceView(RenderSlice.RemoteEye, outerEyeView);
            GlobalStorage.Instance.RenderSliceManager.SetSliceView(RenderSlice.RemoteBackground, UniqueObjectManager.Instance.GetComponentByUniqueObjectData<RenderSliceView>(outerSkyData));
            GlobalStorage.Instance.RenderSliceManager.SetSliceEnabled(RenderSlice.RemoteEye, true);
            GlobalStorage.Instance.RenderSliceManager.SetSliceEnabled(RenderSlice.RemoteBackground, true);
        }
        else if (from.UniqueObjectData == dishZoneData)
        {
            SetItemsHidden(false);
            GlobalStorage.Instance.RenderSliceManager.UnsetSliceView(RenderSlice.RemoteEye, outerEyeView);
            // Views are unset with the same objects they were set with on entry.
            GlobalStorage.Instance.RenderSliceManager.UnsetSliceView(RenderSlice.RemoteBackground, UniqueObjectManager.Instance.GetComponentByUniqueObjectData<RenderSliceView>(outerSkyData));
        }

        UpdateArmTarget();
        // Runs on every teleport and ends the effect that a lever activation began.
        StopTeleportPFX();
    }

    public void SetShrinkEnabled(bool shrinkEnabled)
    {
        if (this.shrinkEnabled == shrinkEnabled)
        {
            return;
        }

        this.shrinkEnabled = shrinkEnabled;
        UpdateLeverTeleportEnabled();
        UpdateArmTarget();

        for (int i = 0; i < powerOffEffects.Length; i++)
        {
            // The power-off effects follow shrinkEnabled: they are active while shrinking is
            // enabled.
            powerOffEffects[i].SetActive(shrinkEnabled);
        }
    }

    private void UpdateLeverTeleportEnabled()
    {
        shrinkLever.SetTeleportingEnabled(shrinkEnabled);
    }

    private void UpdateArmTarget()
    {
        var currentZone = GlobalStorage.Instance.TeleportationController.CurrentZone;
        // The dish zone aims the arm at the remote eye camera, a trackable zone aims it at the
        // player's head, and any other zone clears the target. The dish check wins if a zone
        // matches both.
        if (currentZone.UniqueObjectData == dishZoneData)
        {
            rightArmAimSystem.SetTarget(GlobalStorage.Instance.RenderSliceManager.GetHmdSliceCamera(RenderSlice.RemoteEye).transform);
        }
        else if (trackableZoneDatas.Contains(currentZone.UniqueObjectData))
        {
            rightArmAimSystem.SetTarget(LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform);
        }
        else
        {
            rightArmAimSystem.SetTarget(null);
        }
    }

    private void SetItemsHidden(bool hide)
    {
        for (int i = 0; i < hideOnShrink.Length; i++)
        {
            if (hide)
            {
                // Only objects that are active at hide time are marked, so objects that were
                // already hidden stay hidden on restore.
                hiddenOnShrink[i] = hideOnShrink[i].activeSelf;
                hideOnShrink[i].SetActive(false);
            }
            else if (hiddenOnShrink[i])
            {
                hideOnShrink[i].SetActive(true);
                hiddenOnShrink[i] = false;
            }
        }

        var garageBrain = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<BrainControlledModule_Lighting>(garageLightUniqueObject);
        if (garageBrain != null)
        {
            // The shadow changes need both the lighting brain and a realtime light component on
            // its directional light; if either is missing, only the object hiding takes effect.
            var worldLight = garageBrain.SceneDirectionalLight.gameObject.GetComponent<ValveRealtimeLight>();
            if (worldLight != null)
            {
                if (!hasCachedDefaultGarageSettings)
                {
                    originalShadowAngle = worldLight.m_shadowAngle;
                    originalNearClip = worldLight.m_shadowNearClip;
                    originalFarClip = worldLight.m_shadowFarClip;
                    hasCachedDefaultGarageSettings = true;
                }
                // Hiding applies fixed shadow angle and clip values; unhiding puts back the cached
                // originals.
                worldLight.m_shadowAngle = hide? 6.7f : originalShadowAngle;
                worldLight.m_shadowNearClip = hide ? 100 : originalNearClip;
                worldLight.m_shadowFarClip = hide ? 103 : originalFarClip;
            }
        }
    }
}
