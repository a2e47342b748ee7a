using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fixed-size pool handed out round-robin. Fetch never checks whether an object is still in use, so
/// once all are out the oldest is reused.
/// </summary>
public class LoopingObjectPool<T> where T : UnityEngine.Object
{
    private List<T> objects; //pool of objects
    /// <summary>
    /// Starts at -1 so the first Fetch returns index 0.
    /// </summary>
    private int nextIndex = -1; //our index

    //Constructor. Creates our pool!
    public LoopingObjectPool(T prefab, int capacity, Transform parent)
    {
        objects = new List<T>();
        string name;
        for (int i = 0; i < capacity; i++)
        {

            objects.Add(GameObject.Instantiate<T>(prefab)); // give us x instantiated objects based on the T type it was given

            Transform itemTransform = GetItemTransform(objects[i]);
            GameObject go = itemTransform.gameObject;

            name = go.name;
            // Removes the "(Clone)" suffix Unity adds to instantiated copies, e.g. "Disc(Clone)"
            // becomes "Disc".
            go.name = name.Remove(name.Length - ("(Clone)".Length));
            if (itemTransform != null)//we move the object to the parent
                itemTransform.SetParent(parent, false);

            go.SetActive(false);

        }
    }

    /// <summary>
    /// 'Fetch' a pooled object!
    /// </summary>
    public T Fetch(Vector3 pos, Quaternion rot)
    {
        T item = null;

        // Wraps from the last item to 0. With capacity 3, fetches return 0, 1, 2, 0, 1 and so on.
        // Requires a capacity of at least 1.
        if (nextIndex < objects.Count - 1)//if we have room, pull object from the pool and also increment the index first
            item = objects[++nextIndex];
        else
        {
            nextIndex = 0;//reset to zero don't increment
            item = objects[nextIndex];
        }

        Transform itemTransform = GetItemTransform(item);
        if (itemTransform != null)
        {
            //set item position and active before you exit out
            itemTransform.position = pos;
            itemTransform.rotation = rot;
            itemTransform.gameObject.SetActive(true);
        }

        return item;//returns item
    }

    /// <summary>
    /// Get the game object's transform.
    /// </summary>
    private Transform GetItemTransform(T item)
    {
        if (item == null)
            return null;
        // Only GameObjects and Components have transforms. Other Object types get null and are
        // returned without positioning or activation.
        if (item is GameObject)//is the Generic a game object?
            return (item as GameObject).transform;

        if (item is Component)//is the Generic a component of some kind?
            return (item as Component).transform;

        return null;
    }
}
