/*
 * Keeps a list of prefab clones under a container and treats any clone that is inactive in the
 * hierarchy as free. Fetch returns the first free clone without activating it, so the caller
 * claims it by activating it, and Fetch adds a new clone when none is free. The list is
 * serialized, so clones built in the editor carry over, and Awake rebuilds only when it is empty.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Simple pool of inactive prefab instances parented under a container.
/// Instantiates a new instance when none is free.
/// </summary>
public class SimplePool : MonoBehaviour 
{
	[SerializeField] private GameObject prefab = null;
	[SerializeField] private Transform poolContainer = null;
	[SerializeField] private int capacity = 0;
	
	[HideInInspector]
	public List<GameObject> pool = new List<GameObject>();

	private void Awake()
	{
		if (pool.Count == 0)
		{
			CreatePool();
		}
	}

    private void Reset()
    {
		if(poolContainer == null)
        {
			poolContainer = transform;
        }
    }
    
    public void CreatePool()
	{
		if (prefab)
		{
			if (pool.Count != 0)
			{
				for (int i = 0; i < pool.Count; ++i)
				{
					if(pool[i] != null)
					{
						// DestroyImmediate rather than Destroy, so clearing also works when called
						// outside play mode.
						DestroyImmediate(pool[i]);
					}
				}

				pool.Clear();
				Debug.Log("Removed Old Objects and References existing pool");
			}

			pool = new List<GameObject>();

			// Clones copy the prefab's active state, so deactivating it first makes every clone
			// start inactive; it is reactivated afterwards.
			prefab.SetActive(false);

			for (int i = 0; i < capacity; ++i)
			{
				GameObject clone = Instantiate(prefab);
				clone.transform.SetParent(poolContainer, false);
				pool.Add(clone);
			}

			prefab.SetActive(true);
		}
	}

	public GameObject Fetch()
	{
		if (pool == null || pool.Count == 0)
		{
			CreatePool();
		}

		for (int i = 0; i < pool.Count; ++i)
		{
			if (pool[i] && !pool[i].gameObject.activeInHierarchy)
			{
				return pool[i].gameObject;
			}
		}

		Debug.LogWarning("SimplePool instantiated an object because there were none to fetch - if you see this message frequently the pool needs to be fixed", gameObject);
		return CreateAndAddNewGameObject();
	}

	private GameObject CreateAndAddNewGameObject()
	{
		prefab.SetActive(false);
		GameObject go = Instantiate(prefab) as GameObject;
		prefab.SetActive(true);

		go.SetActive(false);
		go.transform.parent = poolContainer.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;

		pool.Add(go);

		return go;
	}
}
