using System;
using System.Collections;
using UnityEngine;

namespace LanlaLin
{
    // Front end of the headset fade. FadeOut covers the view in backgroundColor, FadeIn clears it;
    // the platform subclass runs the routine, drives currentAlpha, clears the routine's handle when
    // it is done and raises the progress callbacks. The returned Coroutine can be yielded on.
    public abstract class ScreenFader : MonoBehaviour
    {
        [SerializeField]
        protected Color backgroundColor = Color.black;

        protected float currentAlpha;
        protected Coroutine fadeInCoroutine;
        protected Coroutine fadeOutCoroutine;

        public Action OnFadeInBegin;
        public Action OnFadeInComplete;
        public Action OnFadeOutComplete;

        public bool IsFading
        {
            get { return fadeInCoroutine != null || fadeOutCoroutine != null; }
        }

        // A new fade replaces one still running in the other direction.
        public Coroutine FadeIn(float fadeTime, bool isSceneLoad)
        {
            StopFade(ref fadeOutCoroutine);
            StopFade(ref fadeInCoroutine);
            fadeInCoroutine = StartCoroutine(FadeInRoutine(fadeTime, isSceneLoad));
            return fadeInCoroutine;
        }

        public Coroutine FadeOut(float fadeTime, bool isSceneLoad)
        {
            StopFade(ref fadeInCoroutine);
            StopFade(ref fadeOutCoroutine);
            fadeOutCoroutine = StartCoroutine(FadeOutRoutine(fadeTime, isSceneLoad));
            return fadeOutCoroutine;
        }

        protected virtual void OnEnable()
        {
        }

        // Deactivating the fader ends its routines, so no fade is left reported as running.
        protected virtual void OnDisable()
        {
            StopFade(ref fadeInCoroutine);
            StopFade(ref fadeOutCoroutine);
        }

        protected abstract IEnumerator FadeInRoutine(float fadeTime, bool isSceneLoad);

        protected abstract IEnumerator FadeOutRoutine(float fadeTime, bool isSceneLoad);

        private void StopFade(ref Coroutine fade)
        {
            if (fade != null)
            {
                StopCoroutine(fade);
                fade = null;
            }
        }
    }
}
