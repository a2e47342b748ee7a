/*
 * Deactivates a set of game objects when DeathController reports a death and reactivates them on
 * respawn. It subscribes to the singleton's events while enabled and unsubscribes when disabled.
 */
using UnityEngine;

public class DisableOnDeath : MonoBehaviour {

    [SerializeField]
    private GameObject[] gameObjectsToDisable;

    /// <summary>
    /// Prevents subscribing twice. On the first enable, OnEnable runs before Start, so Start
    /// subscribes only if the singleton was missing during that OnEnable.
    /// </summary>
    private bool hasAddedDelegates = false;

    private void Start()
    {
        AddDelegates();
    }

    private void OnEnable()
    {
        AddDelegates();
    }

    private void OnDisable()
    {
        RemoveDelegates();
    }

    private void AddDelegates()
    {
        if (!hasAddedDelegates && DeathController.Instance != null)
        {
            DeathController.Instance.OnDeath += OnDeath;
            DeathController.Instance.OnRespawn += OnRespawn;
            hasAddedDelegates = true;
        }
    }

    private void RemoveDelegates()
    {
        // If the singleton is gone at this point, the flag stays set.
        if (hasAddedDelegates && DeathController.Instance != null)
        {
            DeathController.Instance.OnDeath -= OnDeath;
            DeathController.Instance.OnRespawn -= OnRespawn;
            hasAddedDelegates = false;
        }
    }

    private void OnDeath()
    {
        for (int i = 0, count = gameObjectsToDisable.Length; i < count; ++i)
        {
            gameObjectsToDisable[i].SetActive(false);
        }
    }

    private void OnRespawn()
    {
        for (int i = 0, count = gameObjectsToDisable.Length; i < count; ++i)
        {
            gameObjectsToDisable[i].SetActive(true);
        }
    }

}
