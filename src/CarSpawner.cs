using System.Collections;
using UnityEngine;

// Street traffic for one lane. While enabled it sends a random car from the lane's start every few
// seconds; each car drives to the lane's end and is destroyed there, also after the spawner is
// turned off.
public class CarSpawner : MonoBehaviour
{
    [SerializeField]
    private GameObject[] carPrefabs;
    [SerializeField]
    private Transform laneStart;
    [SerializeField]
    private Transform laneEnd;
    [SerializeField]
    private float speed = 12f;
    [SerializeField]
    private float minInterval = 3f;
    [SerializeField]
    private float maxInterval = 8f;

    private float nextSpawnTime;

    private void OnEnable()
    {
        nextSpawnTime = Time.time + Random.Range(minInterval, maxInterval);
    }

    private void Update()
    {
        if (Time.time >= nextSpawnTime)
        {
            Quaternion heading = Quaternion.LookRotation(laneEnd.position - laneStart.position);
            GameObject car = Instantiate(carPrefabs[Random.Range(0, carPrefabs.Length)], laneStart.position, heading, this.GetTransientSceneRoot());
            StartCoroutine(Drive(car.transform));
            nextSpawnTime = Time.time + Random.Range(minInterval, maxInterval);
        }
    }

    private IEnumerator Drive(Transform car)
    {
        // A car destroyed on the way (for example by a scene unload) just ends its drive.
        while (car != null && car.position != laneEnd.position)
        {
            car.position = Vector3.MoveTowards(car.position, laneEnd.position, speed * Time.deltaTime);
            yield return null;
        }
        if (car != null)
        {
            Destroy(car.gameObject);
        }
    }
}
