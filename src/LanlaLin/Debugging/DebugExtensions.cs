/*
 * Extension methods on UnityEngine.Object that forward to Debug.Log, LogWarning or LogError only
 * when the object's instance ID equals the given ID. A script shared by many objects can call them
 * on each instance, and only the matching one writes.
 */
using UnityEngine;

namespace LanlaLin.Debugging
{
    public static class DebugExtensions
    {
        /// <summary>
        /// Example: every instance calls this.Log(id, msg); only the object whose GetInstanceID()
        /// equals id logs.
        /// </summary>
        public static void Log(this Object obj, int instanceID, object message)
        {
            if (obj.GetInstanceID() == instanceID) Debug.Log(message);
        }

        /// <summary>
        /// The context overloads pass the object on to Unity, which links the console entry to that
        /// object.
        /// </summary>
        public static void Log(this Object obj, int instanceID, object message, Object context)
        {
            if (obj.GetInstanceID() == instanceID) Debug.Log(message, context);
        }

        public static void LogWarning(this Object obj, int instanceID, object message)
        {
            if (obj.GetInstanceID() == instanceID) Debug.LogWarning(message);
        }

        public static void LogWarning(this Object obj, int instanceID, object message, Object context)
        {
            if (obj.GetInstanceID() == instanceID) Debug.LogWarning(message, context);
        }

        public static void LogError(this Object obj, int instanceID, object message)
        {
            if (obj.GetInstanceID() == instanceID) Debug.LogError(message);
        }

        public static void LogError(this Object obj, int instanceID, object message, Object context)
        {
            if (obj.GetInstanceID() == instanceID) Debug.LogError(message, context);
        }
    }
}
