using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // The registry from UniqueObjectData to the live UniqueObject that UniqueObject registers itself in.
    public class UniqueObjectManager : MonoBehaviour
    {
        private readonly Dictionary<UniqueObjectData, UniqueObject> uniqueObjects = new Dictionary<UniqueObjectData, UniqueObject>();

        private static UniqueObjectManager instance;

        // The current manager or null, without creating one (for OnDisable/OnDestroy paths).
        public static UniqueObjectManager _instanceNoCreate { get { return instance; } }

        public static UniqueObjectManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<UniqueObjectManager>();
                    if (instance == null)
                    {
                        new GameObject("_UniqueObjectManager").AddComponent<UniqueObjectManager>();
                    }
                }
                return instance;
            }
        }

        public Dictionary<UniqueObjectData, UniqueObject> UniqueObjects { get { return uniqueObjects; } }

        private void Awake()
        {
            if (instance == null || instance == this)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }

        // A later object with the same data replaces the earlier one, e.g. a respawned room whose old copy
        // is still being destroyed.
        public void RegisterObject(UniqueObject uniqueObject)
        {
            UniqueObject existing;
            if (uniqueObjects.TryGetValue(uniqueObject.UniqueObjectData, out existing) && existing != null && existing != uniqueObject)
            {
                Debug.LogWarning("UniqueObject " + uniqueObject.UniqueObjectData.UniqueName + " registered twice; " + uniqueObject.name + " replaces " + existing.name);
            }
            uniqueObjects[uniqueObject.UniqueObjectData] = uniqueObject;
        }

        // Only drops the entry if it still points at this object.
        public void UnregisterObject(UniqueObject uniqueObject)
        {
            UniqueObject existing;
            if (uniqueObject.UniqueObjectData != null && uniqueObjects.TryGetValue(uniqueObject.UniqueObjectData, out existing) && ReferenceEquals(existing, uniqueObject))
            {
                uniqueObjects.Remove(uniqueObject.UniqueObjectData);
            }
        }

        // Null when nothing live is registered under the data.
        public UniqueObject GetObjectByUniqueObjectData(UniqueObjectData data)
        {
            UniqueObject uniqueObject;
            if (data == null || !uniqueObjects.TryGetValue(data, out uniqueObject))
            {
                return null;
            }
            if (uniqueObject == null)
            {
                uniqueObjects.Remove(data);
                return null;
            }
            return uniqueObject;
        }

        public T GetComponentByUniqueObjectData<T>(UniqueObjectData data) where T : Component
        {
            UniqueObject uniqueObject = GetObjectByUniqueObjectData(data);
            return uniqueObject != null ? uniqueObject.GetComponent<T>() : null;
        }

        public bool UniqueObjectExists(UniqueObjectData data)
        {
            return GetObjectByUniqueObjectData(data) != null;
        }
    }
}
