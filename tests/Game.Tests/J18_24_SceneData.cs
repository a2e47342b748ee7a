using System;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

namespace Game.Tests
{
    // What the scene files of jobs J18-J24 would hold, set as the engine sets it, and the log and effect watching
    // those tests share.
    static class J18SceneData
    {
        // Builds an inactive object, lets the caller add and fill its components, then wakes it, as a scene load does.
        public static GameObject Build(string name, Vector3 position, Action<GameObject> fill)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            fill(go);
            go.SetActive(true);
            return go;
        }

        public static T Asset<T>(string name) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        public static AudioClip Clip(string name, float seconds = 1f)
        {
            return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
        }

        public static bool IsPlaying(AudioClip clip)
        {
            return Array.Exists(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.clip == clip && s.isPlaying);
        }

        // A held-sized physics item: a renderer, a solid box and a body that does not fall.
        public static GameObject Item(string name, Vector3 position, WorldItemData data = null, Action<GameObject> fill = null)
        {
            return Build(name, position, go =>
            {
                go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
                go.AddComponent<BoxCollider>().size = Vector3.one * 0.08f;
                go.AddComponent<Rigidbody>().isKinematic = true;
                go.AddComponent<PickupableItem>();
                if (data != null)
                {
                    JobScene.Set(go.AddComponent<WorldItem>(), "data", data);
                }
                if (fill != null)
                {
                    fill(go);
                }
            });
        }

        public static void SetGrabbing(HandController hand, bool grabbing)
        {
            hand.GetDebugTrackedController().isGrabbing = grabbing;
        }

        // Runs the action and returns the messages of the given log type it printed.
        public static List<string> Logged(LogType type, Action run)
        {
            List<string> messages = new List<string>();
            Application.LogCallback onLog = (text, stack, logType) => { if (logType == type) messages.Add(text); };
            Application.logMessageReceived += onLog;
            try
            {
                run();
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
            return messages;
        }

        // A Brain effect run that reports when the module completes it.
        public static BrainEffectInstance Effect(BrainControlledModule module, Action onComplete)
        {
            BrainEffectInstance effect = new BrainEffectInstance(new BrainEffect(), null);
            module.OnComplete += (m, e) => { if (e == effect) onComplete(); };
            return effect;
        }

        // The verbs raised for an item kind while the action runs.
        public static List<string> Events(WorldItemData item, Action run)
        {
            List<string> verbs = new List<string>();
            Action<WorldItemData, string, WorldItemData, float> onEvent = (i, verb, i2, amount) => { if (i == item) verbs.Add(verb); };
            WorldEventsManager.Instance.OnEventOccurred += onEvent;
            try
            {
                run();
            }
            finally
            {
                WorldEventsManager.Instance.OnEventOccurred -= onEvent;
            }
            return verbs;
        }
    }
}
