// Stand-in for the engine's scene management: scenes by name; scene files are not written, so a load makes an empty scene.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int sceneHandle;

        internal Scene(int handle)
        {
            sceneHandle = handle;
        }

        public int handle
        {
            get { return sceneHandle; }
        }

        public string name
        {
            get
            {
                string n;
                return SceneManager.names.TryGetValue(sceneHandle, out n) ? n : null;
            }
        }

        public bool isLoaded
        {
            get { return SceneManager.loaded.Contains(sceneHandle); }
        }

        public bool IsValid()
        {
            return SceneManager.names.ContainsKey(sceneHandle);
        }

        /// <summary>
        /// Nothing here checks that the scene is valid or loaded. An unloaded or invalid scene just
        /// gets the live roots that carry its handle, usually none, whereas Unity throws for a
        /// scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            int h = sceneHandle;
            return EngineLoop.LiveGameObjects().Where(go => go.transform.parent == null && go.sceneHandle == h).ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.sceneHandle == b.sceneHandle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.sceneHandle != b.sceneHandle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).sceneHandle == sceneHandle;
        }

        public override int GetHashCode()
        {
            return sceneHandle;
        }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string> { { 1, "Start" }, { DontDestroyOnLoadHandle, "DontDestroyOnLoad" } };
        internal static readonly HashSet<int> loaded = new HashSet<int> { 1, DontDestroyOnLoadHandle };
        static readonly List<KeyValuePair<string, AsyncOperation>> pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
        static int nextHandle = 2;

        internal static int ActiveHandle { get; private set; } = 1;

        public static Scene GetActiveScene()
        {
            return new Scene(ActiveHandle);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (KeyValuePair<int, string> pair in names)
            {
                if (pair.Value == name && loaded.Contains(pair.Key))
                {
                    return new Scene(pair.Key);
                }
            }
            return new Scene(0);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        /// <summary>
        /// Any name is accepted, and the load takes effect before this call returns: the new handle
        /// is loaded and, in Single mode, made active at once. Unity refuses scenes missing from
        /// the build settings and loads the scene in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in EngineLoop.LiveGameObjects())
                {
                    if (go.transform.parent == null && go.sceneHandle != DontDestroyOnLoadHandle)
                    {
                        Object.Destroy(go);
                    }
                }
                loaded.RemoveWhere(h => h != DontDestroyOnLoadHandle);
            }
            int handle = nextHandle++;
            names[handle] = sceneName;
            loaded.Add(handle);
            if (mode == LoadSceneMode.Single)
            {
                ActiveHandle = handle;
                Time.levelLoadTime = Time.time;
            }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            op.onFinish = () => LoadScene(sceneName, mode);
            pendingLoads.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        // Finishes the loads asked for in an earlier frame; the frame loop calls it at the start of each frame.
        internal static void FinishPendingLoads()
        {
            foreach (KeyValuePair<string, AsyncOperation> pending in pendingLoads.ToArray())
            {
                if (pending.Value.allowSceneActivation)
                {
                    pendingLoads.Remove(pending);
                    pending.Value.Finish();
                }
            }
        }

        internal static void ResetScenes()
        {
            names.Clear();
            names[1] = "Start";
            names[DontDestroyOnLoadHandle] = "DontDestroyOnLoad";
            loaded.Clear();
            loaded.Add(1);
            loaded.Add(DontDestroyOnLoadHandle);
            pendingLoads.Clear();
            ActiveHandle = 1;
            nextHandle = 2;
        }
    }
}
