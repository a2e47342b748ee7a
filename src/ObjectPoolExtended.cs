/*
 * Builds an ObjectPool of the configured prefab in Awake from inspector settings and forwards
 * fetch and release calls to it, so neither call may be made before this object's Awake has run.
 */
using UnityEngine;
using LanlaLin;

/// <summary>
/// Wraps an ObjectPool of GameObjects that is configured from the inspector.
/// </summary>
public class ObjectPoolExtended : MonoBehaviour
{
    [SerializeField]
    GameObject pooledObject;
    [SerializeField]
    int poolSize;
    [SerializeField]
    bool autoInitOnPoolEmpty = true;
    [SerializeField]
    bool setActiveOnPooling;
    [SerializeField]
    Transform poolContainer;

    private ObjectPool<GameObject> objectPool;

    [SerializeField]
    Vector3 initPoolOffset = Vector3.zero;

    void Awake()
    {
        // Arguments pass straight through to the ObjectPool constructor in this order.
        objectPool = new ObjectPool<GameObject>(pooledObject, poolSize, setActiveOnPooling, autoInitOnPoolEmpty,
                                                poolContainer, initPoolOffset);
    }

    public GameObject GetPooledObject()
    {
        return objectPool.Fetch();
    }

    public void ReleaseObject(GameObject obj)
    {
        objectPool.Release(obj);
    }

}
