// Stand-in for the engine's ScriptableObject: a data asset; CreateInstance calls Awake and OnEnable as the engine does.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Cloner.InitSerializedDefaults(so);
            EngineLoop.WakeAsset(so);
            return so;
        }
    }
}
