/*
 * Keeps the shared game-wide references (save data, managers, controllers) as one instance that
 * survives scene loads. Instance finds an existing object or creates one together with a
 * MultiSceneController and a persistent TransientRoot, and Awake destroys any extra copy.
 * FadeAndLoadScene runs one scene change at a time, fading out and clearing systems before the
 * load.
 */
using System.Collections;
using LanlaLin;
using LanlaLin.SceneManagement;
using LanlaLin.Teleportation;
using UnityEngine;
using UnityEngine.SceneManagement;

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
    /// Only the first manager passed is kept, and later calls are ignored.
    /// </summary>
    public void SetMainItemRecyclerManager(ItemRecyclingManager itemRecyclerManager)
    {
        if (this.MainItemRecyclerManager == null)
        {
            this.MainItemRecyclerManager = itemRecyclerManager;
        }
    }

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

    public MultiSceneController MultiSceneController
    {
        get
        {
            return this.multiSceneController;
        }
    }

    public string CurrentLoadSceneName
    {
        get
        {
            return this.currentLoadSceneName;
        }
    }

    public Transform TransientRoot
    {
        get
        {
            return this.transientRoot;
        }
    }

    /// <summary>
    /// Returns the current instance, or null, without finding or creating one. This suits teardown
    /// code.
    /// </summary>
    public static GlobalStorage no_instantiate_instance
    {
        get
        {
            return GlobalStorage._instance;
        }
    }

    public static GlobalStorage Instance
    {
        get
        {
            // A null field first triggers a search of the loaded objects. Only when that finds
            // nothing is a new object built.
            if (GlobalStorage._instance == null)
            {
                GlobalStorage._instance = Object.FindObjectOfType<GlobalStorage>();
                if (GlobalStorage._instance == null)
                {
                    Debug.Log("Creating GlobalStorage object");
                    // AddComponent runs Awake at once, while _instance is still null, so the new
                    // object claims the slot and is marked to persist.
                    GlobalStorage._instance = new GameObject("_GlobalStorage").AddComponent<GlobalStorage>();
                    GlobalStorage._instance.multiSceneController = GlobalStorage.LoadMultiSceneController();
                    GlobalStorage._instance.transientRoot = new GameObject("TransientRoot").transform;
                    Object.DontDestroyOnLoad(GlobalStorage._instance.transientRoot.gameObject);
                }
            }
            return GlobalStorage._instance;
        }
    }

    public void Init()
    {
    }

    public void FadeAndLoadScene(string sceneName, float fadeDuration = 1f)
    {
        // A second request while a load is running is rejected with an error, and the scene
        // already loading is kept.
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

    private IEnumerator FadeAndLoadSceneRoutine(string sceneName, float fadeDuration = 1f)
    {
        if (DeathController.Instance != null)
        {
            DeathController.Instance.PlayerInvincible = true;
        }
        // Teleporting is blocked and any teleport in progress is cancelled before the fade.
        GlobalStorage._instance.TeleportationController.CanTeleport = false;
        GlobalStorage._instance.TeleportationController.CancelTeleport();
        // Waits for any fade already running to finish before starting the fade out.
        yield return new WaitWhile(() => LanlaLinStorage.Instance.MasterHMDAndInputController.ScreenFader.IsFading);
        yield return LanlaLinStorage.Instance.MasterHMDAndInputController.ScreenFader.FadeOut(fadeDuration, true);
        GameUtils.CleanupAllSystemInPreparationForSceneChange();
        SceneManager.LoadScene(sceneName);
        // Clearing the handle lets the next FadeAndLoadScene call go ahead.
        this.currentLoadSceneCoroutine = null;
        yield break;
    }

    private void Awake()
    {
        // The first instance to wake claims the slot and persists. A later duplicate destroys its
        // own GameObject and skips the rest.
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
        // Records the scene that is active at startup as the current one.
        this.currentLoadSceneName = SceneManager.GetActiveScene().name;
    }

    private static MultiSceneController LoadMultiSceneController()
    {
        // If the resource is missing, an error is logged and null is returned, so
        // MultiSceneController stays null.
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

    public static readonly bool SupportSaving = true;

    private bool hasPrimarySceneBeenLoaded;

    private MultiSceneController multiSceneController;

    private Coroutine currentLoadSceneCoroutine;

    private string currentLoadSceneName;

    private Transform transientRoot;

    private static GlobalStorage _instance;
}
