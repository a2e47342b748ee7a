/*
 * Spawns laundryAmount random laundry prefabs as inactive children, then activates them one by one
 * over time from a Start coroutine.
 */
using UnityEngine;
using System.Collections;

public class LaundrySpawner : MonoBehaviour
{
    [SerializeField]
    private GameObject[] toSpawn;
    [SerializeField]
    private int laundryAmount;

    private GameObject[] laundry;
    [SerializeField]
    private Transform aboveDryerLocation;

	private IEnumerator Start ()
    {
        laundry = new GameObject[laundryAmount];

        for (int i = 0; i < laundryAmount; i++)
        {
            float randomRoll = Random.Range(0f, 100f);
            // One roll drives both choices: below 25 of 100, about one in four, the item appears
            // upright above the dryer, otherwise at the spawner with a random rotation.
            Vector3 spawnLocation = randomRoll < 25f ? aboveDryerLocation.position : transform.position;
            Quaternion spawnRotation = randomRoll < 25f ? Quaternion.identity : Quaternion.Euler(Random.insideUnitSphere * 360f);
            GameObject instance = (GameObject)Object.Instantiate(toSpawn[Random.Range(0, toSpawn.Length)], spawnLocation, spawnRotation);
            // Each prefab needs a Rigidbody, or this line throws.
            instance.GetComponent<Rigidbody>().isKinematic = false;
            instance.SetActive(false);
            instance.transform.parent = transform;
            laundry[i] = instance;
        }

        for(int activationIndex = 0; activationIndex < laundryAmount; activationIndex++)
        {
            // Waits 0.2 to 0.4 s between activations, so 10 items take 2 to 4 s to all appear.
            yield return new WaitForSeconds(Random.Range(0.2f, 0.4f));
            laundry[activationIndex].SetActive(true);
        }
    }
}
