/*
 * Open activates the window and moves it to the last sibling, so UI draws it over its siblings and
 * GetClickableAt picks its clickables first. It then grows its scale from zero to the scale it had
 * at Awake. The close button's Clicked deactivates it and raises Closed with the window.
 */
using System;
using System.Collections;
using UnityEngine;

namespace LanlaLin.Computer
{
    // A desktop window or popup. Opening activates it (and the program inside) and scales it up;
    // its close button deactivates it.
    public class ComputerWindow : MonoBehaviour
    {
        public event Action<ComputerWindow> Closed;

        [SerializeField] private ComputerClickable _closeButton;
        [SerializeField] private float _openDuration = 0.2f;

        /// <summary>
        /// Full open size, taken at Awake; OpenAsync scales from zero up to it.
        /// </summary>
        private Vector3 openScale;

        private void Awake()
        {
            openScale = transform.localScale;
            _closeButton.Clicked += delegate { Close(); };
        }

        public Coroutine Open()
        {
            // Activating first also runs Awake for a window that was never active, so openScale is
            // set before the scale-up starts.
            gameObject.SetActive(true);
            BringToForeground();
            return StartCoroutine(OpenAsync());
        }

        public void BringToForeground()
        {
            transform.SetAsLastSibling();
        }

        private void Close()
        {
            gameObject.SetActive(false);
            if (Closed != null)
            {
                Closed(this);
            }
        }

        private IEnumerator OpenAsync()
        {
            // With _openDuration 0.2 and 0.05 s frames, the scale steps through 0, 0.25, 0.5 and
            // 0.75 of full, then snaps to full. A zero duration skips straight to full.
            for (float t = 0f; t < _openDuration; t += Time.deltaTime)
            {
                transform.localScale = openScale * (t / _openDuration);
                yield return null;
            }
            transform.localScale = openScale;
        }
    }
}
