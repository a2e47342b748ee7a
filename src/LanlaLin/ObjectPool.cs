using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Pre-instantiates copies of a prefab (a GameObject or a component on one) under a container
    // and hands them out again after they are released. With setActiveOnPooling, pooled copies are
    // inactive and a fetch activates them after placing them, so their OnEnable sees the new pose.
    public class ObjectPool<T> where T : Object
    {
        private readonly T prefab;
        private readonly bool setActiveOnPooling;
        private readonly bool autoInitOnPoolEmpty;
        private readonly Transform container;
        private readonly Vector3 offset;
        private readonly List<T> available = new List<T>();

        public ObjectPool(T prefab, int size, bool setActiveOnPooling, bool autoInitOnPoolEmpty, Transform container, Vector3 offset)
        {
            this.prefab = prefab;
            this.setActiveOnPooling = setActiveOnPooling;
            this.autoInitOnPoolEmpty = autoInitOnPoolEmpty;
            this.container = container;
            this.offset = offset;
            for (int i = 0; i < size; i++)
            {
                available.Add(Create());
            }
        }

        public T Fetch()
        {
            T item = Take();
            if (item != null && setActiveOnPooling)
            {
                GetTransform(item).gameObject.SetActive(true);
            }
            return item;
        }

        public T Fetch(Vector3 position, Quaternion rotation)
        {
            T item = Take();
            if (item != null)
            {
                Transform t = GetTransform(item);
                t.SetPositionAndRotation(position, rotation);
                if (setActiveOnPooling)
                {
                    t.gameObject.SetActive(true);
                }
            }
            return item;
        }

        // Places the copy in its parent's space when local is true, and sets its local scale.
        public T Fetch(Vector3 position, Quaternion rotation, bool local, Vector3 scale)
        {
            T item = Take();
            if (item != null)
            {
                Transform t = GetTransform(item);
                if (local)
                {
                    t.localPosition = position;
                    t.localRotation = rotation;
                }
                else
                {
                    t.SetPositionAndRotation(position, rotation);
                }
                t.localScale = scale;
                if (setActiveOnPooling)
                {
                    t.gameObject.SetActive(true);
                }
            }
            return item;
        }

        // The copy stays where it is (callers reparent it themselves); it is only switched off and
        // made available again.
        public void Release(T item)
        {
            if (item == null || available.Contains(item))
            {
                return;
            }
            if (setActiveOnPooling)
            {
                GetTransform(item).gameObject.SetActive(false);
            }
            available.Add(item);
        }

        // Pooled copies destroyed meanwhile (with a parent or a scene) are skipped. An empty pool
        // makes a new copy only with autoInitOnPoolEmpty, else gives null.
        private T Take()
        {
            while (available.Count > 0)
            {
                T item = available[available.Count - 1];
                available.RemoveAt(available.Count - 1);
                if (item != null)
                {
                    return item;
                }
            }
            if (autoInitOnPoolEmpty)
            {
                return Create();
            }
            Debug.LogWarning("ObjectPool of " + prefab.name + " is empty");
            return null;
        }

        private T Create()
        {
            T item = Object.Instantiate(prefab, container, false);
            Transform t = GetTransform(item);
            t.gameObject.name = prefab.name;
            t.localPosition = offset;
            if (setActiveOnPooling)
            {
                t.gameObject.SetActive(false);
            }
            return item;
        }

        private static Transform GetTransform(T item)
        {
            GameObject go = item as GameObject;
            return go != null ? go.transform : (item as Component).transform;
        }
    }
}
