using System.Collections;
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // Rolls the credits on the menu TV: the credits music plays while the roll scrolls up from
    // startHeight to endHeight, where it stays until the credits are stopped.
    public class CreditsController : MonoBehaviour
    {
        [SerializeField]
        private Transform creditsRoll;
        [SerializeField]
        private float startHeight;
        [SerializeField]
        private float endHeight = 10f;
        [SerializeField]
        private float scrollSpeed = 0.05f;
        [SerializeField]
        private AudioSourceHelper lorvevelAudioSource;
        [SerializeField]
        private AudioClip creditsMusic;

        private Coroutine rollRoutine;

        // Starts the roll and the music from the beginning.
        public void PlayCredits()
        {
            StopCredits();
            rollRoutine = StartCoroutine(Roll());
            lorvevelAudioSource.Play(creditsMusic);
        }

        public void StopCredits()
        {
            if (rollRoutine != null)
            {
                StopCoroutine(rollRoutine);
                rollRoutine = null;
            }
            lorvevelAudioSource.Stop();
        }

        private IEnumerator Roll()
        {
            Vector3 position = creditsRoll.localPosition;
            position.y = startHeight;
            creditsRoll.localPosition = position;
            while (position.y < endHeight)
            {
                yield return null;
                position.y = Mathf.MoveTowards(position.y, endHeight, scrollSpeed * Time.deltaTime);
                creditsRoll.localPosition = position;
            }
            rollRoutine = null;
        }
    }
}
