using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LanlaLin
{
    // Delayed callbacks for any code, MonoBehaviour or not. A hidden runner object that survives
    // scene loads checks them every frame against the scaled game clock.
    public static class TimeManager
    {
        public delegate void DelegateTimeComplete();

        private class Entry
        {
            public Delegate callback;
            public bool hasArgument;
            public object argument;
            public Action fire;
            public float time;
        }

        private class Runner : MonoBehaviour
        {
            public readonly List<Entry> entries = new List<Entry>();

            private void Update()
            {
                // Due callbacks fire in the order of their due time, the earlier scheduled first
                // on a tie. A callback cancelled by an earlier one in the same frame is skipped, and
                // one scheduled from a callback waits at least until the next frame.
                float now = Time.time;
                List<Entry> due = entries.Where(e => e.time <= now).OrderBy(e => e.time).ToList();
                for (int i = 0; i < due.Count; i++)
                {
                    if (entries.Remove(due[i]) == false)
                    {
                        continue;
                    }
                    // As with MonoBehaviour.Invoke, a callback whose object has been destroyed is
                    // dropped.
                    UnityEngine.Object target = due[i].callback.Target as UnityEngine.Object;
                    if (ReferenceEquals(target, null) == false && target == null)
                    {
                        continue;
                    }
                    try
                    {
                        due[i].fire();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private static Runner runner;

        public static void Invoke(DelegateTimeComplete callback, float seconds)
        {
            Add(new Entry { callback = callback, fire = () => callback(), time = seconds });
        }

        public static void Invoke<T>(Action<T> callback, T argument, float seconds)
        {
            Add(new Entry { callback = callback, hasArgument = true, argument = argument, fire = () => callback(argument), time = seconds });
        }

        // Cancels every pending call of the callback that was scheduled without an argument.
        public static void CancelInvoke(DelegateTimeComplete callback)
        {
            Remove(e => !e.hasArgument && e.callback.Equals(callback));
        }

        // Cancels every pending call of the callback with an equal argument.
        public static void CancelInvoke<T>(Action<T> callback, T argument)
        {
            Remove(e => e.hasArgument && e.callback.Equals(callback) && Equals(e.argument, argument));
        }

        public static void CancelAllInvokes()
        {
            Remove(e => true);
        }

        private static void Add(Entry entry)
        {
            // The runner is made on first use and again after it was destroyed (which drops what
            // was pending on it).
            if (runner == null)
            {
                GameObject go = new GameObject("_TimeManager");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            entry.time += Time.time;
            runner.entries.Add(entry);
        }

        private static void Remove(Predicate<Entry> match)
        {
            if (runner != null)
            {
                runner.entries.RemoveAll(match);
            }
        }
    }
}
