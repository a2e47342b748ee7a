/*
 * Keeps a fixed pool of aliens under this object and reactivates one idle alien every 30 to 40
 * seconds for as long as the spawner runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShootoutAlienSpawner : MonoBehaviour
{
    private const float MIN_TIME_TO_NEXT_SPAWN = 30f;
    private const float MAX_TIME_TO_NEXT_SPAWN = 40f;

    [SerializeField]
    private GameObject alienPrefab;

    [SerializeField]
    private AnimationClip[] alienAnimationClips;

    [SerializeField]
    private int capacity = 3;

    private List<ShootoutAlien> aliens = new List<ShootoutAlien>();

    private void Awake()
    {
        //Create pool of aliens
        for (int i = 0; i < capacity; i++)
        {
            // Instances are parented without keeping their world position, so they take the
            // prefab's local placement under the spawner. They start inactive.
            ShootoutAlien shootoutAlien = Instantiate(alienPrefab).GetComponent<ShootoutAlien>();
            shootoutAlien.transform.SetParent(transform, false);
            aliens.Add(shootoutAlien);
            shootoutAlien.gameObject.SetActive(false);
        }
    }

    private IEnumerator Start()
    {
        while(true)
        {
            yield return new WaitForSeconds(Random.Range(MIN_TIME_TO_NEXT_SPAWN, MAX_TIME_TO_NEXT_SPAWN));

            int alienToSpawn = -1;

            // The loop does not break, so the highest-index inactive alien is chosen. If all are
            // active, this round spawns nothing and the next wait begins.
            for (int i = 0; i < aliens.Count; i++)
            {
                if (!aliens[i].gameObject.activeInHierarchy)
                {
                    alienToSpawn = i;
                }
            }
            
            if (alienToSpawn != -1)
            {
                aliens[alienToSpawn].gameObject.SetActive(true);
            }
        }
    }
}
