// Stand-in for the engine's player loop: lifecycle messages, the frame loop, coroutines, Invoke and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeat;
        }

        public static bool QuitRequested { get; internal set; }

        static partial void PhysicsStep(float deltaTime);

        static partial void FrameEnded();

        // Runs one frame of the given length, in the engine's order.
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            SceneManagement.SceneManager.FinishPendingLoads();

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started && mb.live && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Call(mb, "Start", null);
                }
            }

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.BeginFixedStep();
                ForEachLive("FixedUpdate");
                PhysicsStep(Time.fixedDeltaTime);
                foreach (Coroutine c in coroutines.ToArray())
                {
                    if (!c.done && c.waitsForFixedUpdate)
                    {
                        Step(c);
                    }
                }
                Time.EndFixedStep();
            }

            ForEachLive("Update");

            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && IsReady(c))
                {
                    Step(c);
                }
            }

            foreach (InvokeEntry entry in invokes.ToArray())
            {
                if (entry.time > Time.time || !invokes.Contains(entry))
                {
                    continue;
                }
                if (entry.owner == null)
                {
                    invokes.Remove(entry);
                    continue;
                }
                if (entry.repeat > 0f)
                {
                    entry.time += entry.repeat;
                }
                else
                {
                    invokes.Remove(entry);
                }
                Call(entry.owner, entry.method, null);
            }

            ForEachLive("LateUpdate");

            // Nothing is rendered in this loop, unlike Unity's frame, so coroutines waiting for
            // the end of the frame resume right after LateUpdate.
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.waitsForEndOfFrame)
                {
                    Step(c);
                }
            }

            FrameEnded();

            foreach (KeyValuePair<Object, float> pending in pendingDestroys.ToArray())
            {
                if (pending.Value <= Time.time)
                {
                    pendingDestroys.Remove(pending);
                    if (pending.Key)
                    {
                        DestroyNow(pending.Key);
                    }
                }
            }
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count && !QuitRequested; i++)
            {
                Frame(deltaTime);
            }
        }

        public static void RunSeconds(float seconds, float deltaTime = 1f / 60f)
        {
            RunFrames((int)Math.Ceiling(seconds / deltaTime), deltaTime);
        }

        // Destroys every object and clears the clock, so that a test starts from an empty world.
        public static void Reset()
        {
            // Twice: objects that the first pass's OnDisable/OnDestroy handlers create (e.g. a timer runner) go too.
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (GameObject go in gameObjects.ToArray())
                {
                    // Loaded assets stay for the life of the program, as in the engine, like the data assets that point at them.
                    if (go && go.transform.parent == null && !Resources.IsAssetRoot(go))
                    {
                        DestroyNow(go);
                    }
                }
            }
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            QuitRequested = false;
            Time.ResetClock();
            SceneManagement.SceneManager.ResetScenes();
            ResetHooks();
        }

        static partial void ResetHooks();

        static void ForEachLive(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.live && mb.started && !mb.isDestroyed)
                {
                    Call(mb, message, null);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static List<GameObject> LiveGameObjects()
        {
            gameObjects.RemoveAll(go => go.isDestroyed);
            return gameObjects.ToList();
        }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
            {
                foreach (GameObject d in Subtree(child.gameObject))
                {
                    yield return d;
                }
            }
        }

        internal static void Wake(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.isDestroyed)
            {
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                Call(mb, "Awake", null);
            }
            if (!mb.live && mb.isActiveAndEnabled)
            {
                mb.live = true;
                Call(mb, "OnEnable", null);
            }
        }

        internal static void WakeAsset(ScriptableObject asset)
        {
            foreach (string message in new[] { "Awake", "OnEnable" })
            {
                MethodInfo method = FindMethod(asset.GetType(), message, false);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(asset, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e, asset);
                    }
                }
            }
        }

        internal static void ActivateHierarchy(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (go.activeInHierarchy)
                    {
                        Wake(c);
                    }
                }
            }
        }

        internal static void DeactivateHierarchy(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.live && !mb.isActiveAndEnabled)
                    {
                        mb.live = false;
                        StopCoroutines(mb, co => true);
                        Call(mb, "OnDisable", null);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.gameObject == null)
            {
                return;
            }
            if (mb.enabled)
            {
                if (mb.gameObject.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
            else if (mb.live)
            {
                mb.live = false;
                Call(mb, "OnDisable", null);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay <= 0f && obj.destroyPending)
            {
                return;
            }
            obj.destroyPending = true;
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<GameObject> all = Subtree(go).ToList();
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        EndBehaviour(c);
                    }
                }
                go.transform.SetParentSilently(null);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components)
                    {
                        c.isDestroyed = true;
                    }
                    g.isDestroyed = true;
                }
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
                    return;
                }
                EndBehaviour(comp);
                comp.isDestroyed = true;
                comp.gameObject.components.Remove(comp);
                return;
            }
            obj.isDestroyed = true;
        }

        static void EndBehaviour(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.isDestroyed)
            {
                return;
            }
            if (mb.live)
            {
                mb.live = false;
                Call(mb, "OnDisable", null);
            }
            StopCoroutines(mb, co => true);
            invokes.RemoveAll(i => i.owner == mb);
            if (mb.awoken)
            {
                Call(mb, "OnDestroy", null);
            }
            behaviours.Remove(mb);
        }

        // Sends a message to every script on the object, as SendMessage does; true when one had the method.
        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.isDestroyed)
                {
                    bool found;
                    object result = CallMethod(mb, methodName, value, out found);
                    received |= found;
                    if (result is IEnumerator && mb.isActiveAndEnabled)
                    {
                        StartCoroutine(mb, (IEnumerator)result);
                    }
                }
            }
            return received;
        }

        // Sends a physics or engine message to the scripts of an object that are active and enabled.
        internal static void SendEngineMessage(GameObject go, string methodName, object value)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                // Only active and enabled scripts get the message here; Unity also sends collision
                // and trigger messages to disabled scripts, so that they can enable themselves in
                // response.
                if (mb != null && mb.isActiveAndEnabled)
                {
                    Call(mb, methodName, value);
                }
            }
        }

        static void Call(MonoBehaviour mb, string methodName, object value)
        {
            bool found;
            object result = CallMethod(mb, methodName, value, out found);
            if (result is IEnumerator && mb.isActiveAndEnabled)
            {
                StartCoroutine(mb, (IEnumerator)result);
            }
        }

        static MethodInfo FindMethod(Type type, string methodName, bool withValue)
        {
            string key = type.FullName + ":" + methodName + ":" + withValue;
            lock (methodCache)
            {
                MethodInfo found;
                if (methodCache.TryGetValue(key, out found))
                {
                    return found;
                }
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != methodName || m.IsGenericMethodDefinition)
                        {
                            continue;
                        }
                        int count = m.GetParameters().Length;
                        if (count == 1 && withValue)
                        {
                            found = m;
                            break;
                        }
                        if (count == 0)
                        {
                            found = m;
                        }
                    }
                }
                methodCache[key] = found;
                return found;
            }
        }

        internal static object CallMethod(MonoBehaviour mb, string methodName, object value, out bool found)
        {
            MethodInfo method = FindMethod(mb.GetType(), methodName, value != null) ?? FindMethod(mb.GetType(), methodName, true);
            found = method != null;
            if (method == null)
            {
                return null;
            }
            object[] args = method.GetParameters().Length == 1 ? new[] { value } : null;
            try
            {
                return method.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
                return null;
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e, mb);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == owner && !c.done && which(c))
                {
                    for (Coroutine t = c; t != null && !t.done; t = t.waitingFor is Coroutine && ((Coroutine)t.waitingFor).parent == t ? (Coroutine)t.waitingFor : null)
                    {
                        t.done = true;
                        coroutines.Remove(t);
                    }
                }
            }
        }

        static bool IsReady(Coroutine c)
        {
            if (c.waitsForFixedUpdate || c.waitsForEndOfFrame)
            {
                return false;
            }
            object y = c.waitingFor;
            if (y is Coroutine)
            {
                Coroutine other = (Coroutine)y;
                return other.done && other.parent != c;
            }
            if (y is AsyncOperation)
            {
                return ((AsyncOperation)y).isDone;
            }
            if (y is WaitForSeconds)
            {
                return Time.time >= c.resumeTime;
            }
            return Time.frameCount >= c.resumeFrame;
        }

        static void Step(Coroutine c)
        {
            if (c.done)
            {
                return;
            }
            c.waitsForFixedUpdate = false;
            c.waitsForEndOfFrame = false;
            c.waitingFor = null;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e, c.owner);
                more = false;
            }
            if (c.done)
            {
                return;
            }
            if (!more)
            {
                Finish(c);
                return;
            }
            object y = c.routine.Current;
            c.waitingFor = y;
            c.resumeFrame = Time.frameCount + 1;
            if (y is WaitForSeconds)
            {
                c.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
            }
            else if (y is WaitForFixedUpdate)
            {
                c.waitsForFixedUpdate = true;
            }
            else if (y is WaitForEndOfFrame)
            {
                c.waitsForEndOfFrame = true;
            }
            else if (y is IEnumerator)
            {
                Coroutine child = new Coroutine { owner = c.owner, routine = (IEnumerator)y, parent = c };
                c.waitingFor = child;
                coroutines.Add(child);
                Step(child);
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            if (c.parent != null && !c.parent.done && c.parent.waitingFor == c)
            {
                Step(c.parent);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = methodName, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            invokes.RemoveAll(i => i.owner == owner && (methodName == null || i.method == methodName));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            return invokes.Any(i => i.owner == owner && (methodName == null || i.method == methodName));
        }

        internal static void SendToAll(string methodName, object value)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.isActiveAndEnabled)
                {
                    Call(mb, methodName, value);
                }
            }
        }
    }
}
