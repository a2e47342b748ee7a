using System.Collections;
using System.Collections.Generic;
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // Fires portal shots: each shot flies from the muzzle to a portal, following it if it moves, and
    // opens it on arrival. Used in a character's hand and as the garage's automatic gun.
    public class PortalGunController : MonoBehaviour
    {
        [SerializeField]
        private Transform fireFromPoint;
        [SerializeField]
        private GameObject shotPrefab;
        [SerializeField]
        private float shotSpeed = 10f;
        [SerializeField]
        private AudioSourceHelper lorvevelAudioSource;
        [SerializeField]
        private AudioClip fireClip;

        private readonly List<GameObject> shotsInFlight = new List<GameObject>();
        // Shots fired before the latest StopCurrentShotsFromOpeningPortals still fly but open nothing.
        private int volley;

        private void OnDisable()
        {
            // Deactivating stops the flights, so their shots go too.
            for (int i = 0; i < shotsInFlight.Count; i++)
            {
                Destroy(shotsInFlight[i]);
            }
            shotsInFlight.Clear();
        }

        public void ShootAt(SwirlyPortalEntranceController portal)
        {
            lorvevelAudioSource.Play(fireClip);
            StartCoroutine(FlyShot(portal, volley));
        }

        public void StopCurrentShotsFromOpeningPortals()
        {
            volley++;
        }

        private IEnumerator FlyShot(SwirlyPortalEntranceController portal, int shotVolley)
        {
            GameObject shot = Instantiate(shotPrefab, fireFromPoint.position, fireFromPoint.rotation, this.GetTransientSceneRoot());
            shotsInFlight.Add(shot);
            while (shot.transform.position != portal.transform.position)
            {
                shot.transform.position = Vector3.MoveTowards(shot.transform.position, portal.transform.position, shotSpeed * Time.deltaTime);
                yield return null;
            }
            shotsInFlight.Remove(shot);
            Destroy(shot);
            if (shotVolley == volley)
            {
                portal.Open();
            }
        }
    }
}
