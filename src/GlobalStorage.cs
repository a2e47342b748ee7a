using System.Collections;
using LanlaLin;
using LanlaLin.SceneManagement;
using LanlaLin.Teleportation;
using UnityEngine;
using UnityEngine.SceneManagement;

// Token: 0x020003FC RID: 1020
public class GlobalStorage : MonoBehaviour
{
    public GameStateData GameStateData { get; private set; }

    public void SetGameStateData(GameStateData data)
    {
        this.GameStateData = data;
    }

    public RenderSliceManager RenderSliceManager { get; private set; }

    public void SetRenderSliceManager(RenderSliceManager renderSliceManager)
    {
        this.RenderSliceManager = renderSliceManager;
    }

    public ExternalCameraController ExternalCameraController { get; private set; }

    /// <summary>
    /// Returns null when no external camera controller has been set.
    /// </summary>
    public Camera ExternalCamera
    {
        get
        {
            if (this.ExternalCameraController != null)
            {
                return this.ExternalCameraController.ExternalCamera;
            }
            return null;
        }
    }

    public void SetExternalCameraController(ExternalCameraController externalCameraController)
    {
        this.ExternalCameraController = externalCameraController;
    }

    public TeleportationController TeleportationController { get; private set; }

    public void SetTeleportationController(TeleportationController teleportationController)
    {
        this.TeleportationController = teleportationController;
    }

    public ItemRecyclingManager MainItemRecyclerManager { get; private set; }

    /// <summary>
    /// Only the first manager is kept and later calls are ignored. Unity's == treats a destroyed
    /// manager as null, so a destroyed one can be replaced.
    /// </summary>
    public void SetMainItemRecyclerManager(ItemRecyclingManager itemRecyclerManager)
    {
        if (this.MainItemRecyclerManager == null)
        {
            this.MainItemRecyclerManager = itemRecyclerManager;
        }
    }

    // Token: 0x170008F6 RID: 2294
    // (get) Token: 0x06001F5F RID: 8031 RVA: 0x000B76EB File Offset: 0x000B5AEB
    public bool HasPrimarySceneBeenLoaded
    {
        get
        {
            return this.hasPrimarySceneBeenLoaded;
        }
    }

    public void SetHasPrimarySceneBeenLoaded(bool state)
    {
        this.hasPrimarySceneBeenLoaded = state;
    }

    // Token: 0x170008F7 RID: 2295
    // (get) Token: 0x06001F61 RID: 8033 RVA: 0x000B76FC File Offset: 0x000B5AFC
    public MultiSceneController MultiSceneController
    {
        get
        {
            return this.multiSceneController;
        }
    }

    // Token: 0x170008F8 RID: 2296
    // (get) Token: 0x06001F62 RID: 8034 RVA: 0x000B7704 File Offset: 0x000B5B04
    public string CurrentLoadSceneName
    {
        get
        {
            return this.currentLoadSceneName;
        }
    }

    // Token: 0x170008F9 RID: 2297
    // (get) Token: 0x06001F63 RID: 8035 RVA: 0x000B770C File Offset: 0x000B5B0C
    public Transform TransientRoot
    {
        get
        {
            return this.transientRoot;
        }
    }

    // Token: 0x170008FA RID: 2298
    // (get) Token: 0x06001F64 RID: 8036 RVA: 0x000B7714 File Offset: 0x000B5B14
    public static GlobalStorage no_instantiate_instance
    {
        // Returns the current instance or null, without searching the scene or creating anything.
        get
        {
            return GlobalStorage._instance;
        }
    }

    // Token: 0x170008FB RID: 2299
    // (get) Token: 0x06001F65 RID: 8037 RVA: 0x000B7720 File Offset: 0x000B5B20
    public static GlobalStorage Instance
    {
        get
        {
            // The lookup goes: the cached instance, then FindObjectOfType, then a new object. Only
            // a newly created instance gets a MultiSceneController and a TransientRoot. An
            // instance found in the scene leaves both null.
            if (GlobalStorage._instance == null)
            {
                GlobalStorage._instance = Object.FindObjectOfType<GlobalStorage>();
                if (GlobalStorage._instance == null)
                {
                    Debug.Log("Creating GlobalStorage object");
                    // AddComponent runs Awake immediately, while _instance is still null. Awake
                    // therefore registers the new object and marks it DontDestroyOnLoad.
                    GlobalStorage._instance = new GameObject("_GlobalStorage").AddComponent<GlobalStorage>();
                    GlobalStorage._instance.multiSceneController = GlobalStorage.LoadMultiSceneController();
                    GlobalStorage._instance.transientRoot = new GameObject("TransientRoot").transform;
                    // The transient root survives scene loads.
                    Object.DontDestroyOnLoad(GlobalStorage._instance.transientRoot.gameObject);
                }
            }
            return GlobalStorage._instance;
        }
    }

    // Token: 0x06001F66 RID: 8038 RVA: 0x000B77B3 File Offset: 0x000B5BB3
    public void Init()
    {
    }

    // Token: 0x06001F67 RID: 8039 RVA: 0x000B77B8 File Offset: 0x000B5BB8
    public void FadeAndLoadScene(string sceneName, float fadeDuration = 1f)
    {
        // Only one load runs at a time. A second request during a load is logged and dropped.
        if (this.currentLoadSceneCoroutine == null)
        {
            this.currentLoadSceneName = sceneName;
            this.currentLoadSceneCoroutine = base.StartCoroutine(this.FadeAndLoadSceneRoutine(sceneName, fadeDuration));
            return;
        }
        Debug.LogError(string.Concat(new string[]
        {
            "Couldn't load scene \"",
            sceneName,
            "\" because currently loading \"",
            this.currentLoadSceneName,
            "\""
        }));
    }

    // Token: 0x06001F68 RID: 8040 RVA: 0x000B7820 File Offset: 0x000B5C20
    private IEnumerator FadeAndLoadSceneRoutine(string sceneName, float fadeDuration = 1f)
    {
        // For the transition, the player is made invincible and teleporting is disabled and
        // cancelled. Neither setting is restored here. TeleportationController must already be
        // set.
        if (DeathController.Instance != null)
        {
            DeathController.Instance.PlayerInvincible = true;
        }
        GlobalStorage._instance.TeleportationController.CanTeleport = false;
        GlobalStorage._instance.TeleportationController.CancelTeleport();
        // Any fade already in progress finishes before the fade-out starts.
        yield return new WaitWhile(() => LanlaLinStorage.Instance.MasterHMDAndInputController.ScreenFader.IsFading);
        yield return LanlaLinStorage.Instance.MasterHMDAndInputController.ScreenFader.FadeOut(fadeDuration, true);
        GameUtils.CleanupAllSystemInPreparationForSceneChange();
        // The coroutine runs on this persistent object, so it survives the scene change. The
        // handle is cleared once LoadScene has been called.
        SceneManager.LoadScene(sceneName);
        this.currentLoadSceneCoroutine = null;
        yield break;
    }

    // Token: 0x06001F69 RID: 8041 RVA: 0x00005ECF File Offset: 0x000040CF
    private void Awake()
    {
        // The first instance persists across scenes. Any later duplicate destroys its own
        // GameObject.
        if (GlobalStorage._instance == null || GlobalStorage._instance == this)
        {
            GlobalStorage._instance = this;
            Object.DontDestroyOnLoad(base.gameObject);
        }
        else if (GlobalStorage._instance != this)
        {
            Object.Destroy(base.gameObject);
            return;
        }
        // Records the scene that was active at startup as the current load name.
        this.currentLoadSceneName = SceneManager.GetActiveScene().name;
    }

    // Token: 0x06001F6A RID: 8042 RVA: 0x000B783C File Offset: 0x000B5C3C
    private static MultiSceneController LoadMultiSceneController()
    {
        // Loaded from Resources. If the load fails, the error is logged and null is returned.
        MultiSceneController multiSceneController = Resources.Load<MultiSceneController>("RAMMultiSceneController");
        MultiSceneController multiSceneController2 = null;
        if (multiSceneController == null)
        {
            Debug.LogError("Couldn't load RAMMultiSceneController prefab");
        }
        else
        {
            multiSceneController2 = Object.Instantiate<MultiSceneController>(multiSceneController);
            multiSceneController2.gameObject.name = "_MultiSceneController";
            Object.DontDestroyOnLoad(multiSceneController2.gameObject);
        }
        return multiSceneController2;
    }

    // Token: 0x04001B3A RID: 6970
    public static readonly bool SupportSaving = true;

    // Token: 0x04001B43 RID: 6979
    private bool hasPrimarySceneBeenLoaded;

    // Token: 0x04001B45 RID: 6981
    private MultiSceneController multiSceneController;

    // Token: 0x04001B47 RID: 6983
    private Coroutine currentLoadSceneCoroutine;

    // Token: 0x04001B48 RID: 6984
    private string currentLoadSceneName;

    // Token: 0x04001B49 RID: 6985
    private Transform transientRoot;

    private static GlobalStorage _instance;
}
