/*
 * Loads a configured list of scenes additively, one after another, registers the SceneController
 * found among each scene's root objects under that scene's name, and then starts activating the
 * primary scene. LoadAllScenes starts the load coroutine once. Each scene load fills
 * sceneNameToSceneController and raises OnSceneLoaded, and AreAllScenesLoaded, GetSceneController
 * and the activation chain all read that dictionary. Activation is driven by events: a
 * controller's OnActivationComplete calls back here, and when shouldActivateAllPostLoad is set,
 * each completion moves currentActivationIndex through sceneNames until reaching the end resets it
 * to -1. Awake sets the default primary name and registers the host scene's own controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LanlaLin.SceneManagement
{
    public class MultiSceneController : MonoBehaviour
    {
        public delegate void OnSceneLoadedHandler(MultiSceneController controller, Scene scene);
        public event OnSceneLoadedHandler OnSceneLoaded;

        public delegate void OnAllScenesLoadedHandler(MultiSceneController controller);
        public event OnAllScenesLoadedHandler OnAllScenesLoaded;

        public delegate void OnSceneControllerRegisteredHandler(MultiSceneController controller, SceneController sceneController);
        public event OnSceneControllerRegisteredHandler OnSceneControllerRegistered;

        [SerializeField]
        private string[] sceneNames;
    
        public string[] SceneNames { get { return this.sceneNames; } }

        [SerializeField]
        private string primarySceneName;

        public string PrimarySceneName { get { return this.primarySceneName; }  }
    
        /// <summary>
        /// Keyed by scene name, with at most one controller per scene: the last root controller
        /// found wins. A scene with no root SceneController gets no entry, which keeps
        /// AreAllScenesLoaded false.
        /// </summary>
        private Dictionary<string, SceneController> sceneNameToSceneController = new Dictionary<string, SceneController>();

        /// <summary>
        /// Only the first call starts loading, and later calls are ignored until
        /// ResetHasLoadingInitiatedFlag. The scene named by skipSceneNamed is not loaded, but if it
        /// is already loaded it is still registered afterwards. activateAllPostLoad decides whether
        /// activation continues past the primary scene.
        /// </summary>
        public void LoadAllScenes(string skipSceneNamed = null, bool activateAllPostLoad = false)
        {
            if (this.hasLoadingInitiated == false)
            {
                this.hasLoadingInitiated = true;
                this.shouldActivateAllPostLoad = activateAllPostLoad;
                StartCoroutine(this.LoadScenesCoroutine(this.sceneNames, skipSceneNamed));
            }    
        }

        /// <summary>
        /// Clearing the flag lets a later LoadAllScenes start another pass. It does not clear
        /// registered controllers or the activation index.
        /// </summary>
        public void ResetHasLoadingInitiatedFlag()
        {
            this.hasLoadingInitiated = false;
        }

        /// <summary>
        /// Returns null both for a null name, after logging an error, and for a scene with no
        /// registered controller.
        /// </summary>
        public SceneController GetSceneController(string sceneName)
        {
            SceneController controller = null;
            if (sceneName == null)
            {
                Debug.LogError("Tried to GetSceneController with null sceneName", this.gameObject);
            }
            else
            {
                this.sceneNameToSceneController.TryGetValue(sceneName, out controller);
            }
            return controller;
        }

        private bool hasLoadingInitiated = false;

        private bool shouldActivateAllPostLoad = false;

        /// <summary>
        /// Loads scenes strictly in array order and waits for each one before starting the next. It
        /// then registers the skipped scene and raises OnAllScenesLoaded only if every listed name
        /// has a controller. It starts primary activation whether or not that event fired.
        /// </summary>
        private IEnumerator LoadScenesCoroutine(string[] sceneNames, string skipSceneNamed = null)
        {
            int count = sceneNames.Length;
            for (int i = 0; i < count; ++i)
            {
                if (sceneNames[i] != skipSceneNamed)
                {
                    yield return StartCoroutine(this.LoadSceneCoroutine(sceneNames[i]));
                }
            }

            if (skipSceneNamed != null)
            {
                this.GetSceneControllerCountAndAddToDictionary(skipSceneNamed);
            }

            if (this.OnAllScenesLoaded != null && this.AreAllScenesLoaded())
            {
                this.OnAllScenesLoaded(this);
            }

            this.ActivatePrimaryScene();
        }

        private IEnumerator LoadSceneCoroutine(string sceneName)
        {
            // A scene that is already loaded is not loaded a second time, but it is still
            // registered below.
            if (SceneManager.GetSceneByName(sceneName).isLoaded == false)
            {
                AsyncOperation op = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                // When no load operation comes back, the error is logged and the coroutine ends
                // early, so this scene is neither registered nor reported through OnSceneLoaded.
                if (op == null)
                {
                    Debug.LogError("MultiSceneController couldn't load scene \"" + sceneName + "\"");
                    yield break;
                }

                while (op.isDone == false)
                {
                    yield return null;
                }
            }

            // Waits one more frame before reading root objects, including for scenes that were
            // already loaded.
            yield return null;

            int controllerCount = this.GetSceneControllerCountAndAddToDictionary(sceneName);
            // Zero root controllers or several are logged as errors, but loading goes on. With
            // several, only the last one stays in the dictionary.
            if (controllerCount == 0)
            {
                Debug.LogError("MultiSceneController loaded scene \"" + sceneName + "\" with no SceneController root object");
            }
            else if (controllerCount > 1)
            {
                Debug.LogError("MultiSceneController loaded scene \"" + sceneName + "\" with " + controllerCount + " SceneController root objects");
            }

            if (this.OnSceneLoaded != null)
            {
                this.OnSceneLoaded(this, SceneManager.GetSceneByName(sceneName));
            }
        }

        /// <summary>
        /// Checks the configured names against the dictionary, so a loaded scene without a
        /// SceneController counts as not loaded.
        /// </summary>
        private bool AreAllScenesLoaded()
        {
            int sceneCount = this.sceneNames.Length;
            for (int i = 0; i < sceneCount; ++i)
            {
                if (this.sceneNameToSceneController.ContainsKey(this.sceneNames[i]) == false)
                {
                    return false;
                }
            }
            return true;
        }

        private int GetSceneControllerCountAndAddToDictionary(string sceneName)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            GameObject[] rootGameObjects = scene.GetRootGameObjects();
            int rootCount = rootGameObjects.Length;
            int controllerCount = 0;
            for (int i = 0; i < rootCount; ++i)
            {
                SceneController controller = rootGameObjects[i].GetComponent<SceneController>();

                if (controller == null)
                {
                    continue;
                }

                // Each root object that has a SceneController overwrites the entry and raises
                // OnSceneControllerRegistered, so a scene with two controllers fires the event
                // twice.
                this.sceneNameToSceneController[sceneName] = controller;
                if (this.OnSceneControllerRegistered != null)
                {
                    this.OnSceneControllerRegistered(this, controller);
                }

                ++controllerCount;
            }
            return controllerCount;
        }

        /// <summary>
        /// -1 means no activation pass is running. ActivateNextScene increments first, so the first
        /// scene it looks at is index 0.
        /// </summary>
        private int currentActivationIndex = -1;

        private void ActivatePrimaryScene()
        {
            if (this.sceneNames == null || this.sceneNames.Length == 0)
            {
                return;
            }

            // Awake normally fills primarySceneName. A name that is missing from sceneNames is an
            // error, and nothing is activated.
            int primaryIndex = this.primarySceneName == null ? 0 : System.Array.IndexOf(this.sceneNames, this.primarySceneName);
            if (primaryIndex < 0)
            {
                Debug.LogError("PrimarySceneName not found in Scene list");
                return;
            }

            string primarySceneName = this.sceneNames[primaryIndex];
            SceneController primarySceneController = null;
            this.sceneNameToSceneController.TryGetValue(primarySceneName, out primarySceneController);
            if (primarySceneController != null)
            {
                // When the primary scene is already active and all scenes should activate, the
                // chain starts straight away. Otherwise the primary scene's activation begins, and
                // its completion event drives the rest.
                if (primarySceneController.IsActivated &&
                    this.shouldActivateAllPostLoad)
                {
                    this.ActivateNextScene();
                }
                else
                {
                    primarySceneController.OnActivationComplete += this.SceneController_OnActivationComplete;
                    primarySceneController.BeginDelayedActivation();
                }
            }
            else
            {
                Debug.LogWarning("Couldn't find SceneController for primary scene");
            }
        }

        /// <summary>
        /// For example, with sceneNames {A,B,C}, primary B and activate-all set: B completes, then
        /// index 0 activates A, and A's completion moves to index 1, B. B is already active, so it
        /// moves on to index 2, C. C's completion raises the index to 3, which is not below 3, so
        /// the index resets to -1.
        /// </summary>
        private void ActivateNextScene()
        {
            this.currentActivationIndex++;

            int sceneCount = this.sceneNames == null ? 0 : this.sceneNames.Length;
            if (this.sceneNames != null && sceneCount > this.currentActivationIndex)
            {
                string scene = this.sceneNames[this.currentActivationIndex];
                if (this.sceneNameToSceneController.ContainsKey(scene))
                {
                    SceneController controller = this.sceneNameToSceneController[scene];
                    if (controller.IsActivated)
                    {
                        this.ActivateNextScene();
                    }
                    else
                    {
                        controller.OnActivationComplete += this.SceneController_OnActivationComplete;
                        controller.BeginDelayedActivation();
                    }
                }
            }
            else
            {
                this.currentActivationIndex = -1;
            }
        }

        private void SceneController_OnActivationComplete(SceneController controller)
        {
            // Unsubscribing keeps one subscription per activation, so a controller that is
            // activated again does not run this handler twice.
            controller.OnActivationComplete -= this.SceneController_OnActivationComplete;

            if (this.shouldActivateAllPostLoad)
            {
                this.ActivateNextScene();
            }
        }

        private void Awake()
        {
            if (string.IsNullOrEmpty(this.primarySceneName) &&
                this.sceneNames != null &&
                this.sceneNames.Length > 0)
            {
                this.primarySceneName = this.sceneNames[0];
            }

            WorldManager.ShouldIgnoreLoadScene = true;

            SceneController controller = this.GetComponent<SceneController>();
            if (controller != null)
            {
                // The host scene's own controller is registered under its name. If the host scene
                // is listed in sceneNames, it counts toward AreAllScenesLoaded and joins the
                // activation chain.
                this.sceneNameToSceneController[this.gameObject.scene.name] = controller;
            }
        }
    }

}
