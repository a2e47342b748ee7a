/*
 * Screen fader that animates the inherited currentAlpha in coroutines, waits two seconds before a
 * fade-in after a scene load, and raises the inherited fade events around each fade.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace LanlaLin
{
    public class ScreenFader_Oculus : ScreenFader {

        protected IEnumerator FadeOverlayRoutine(float fadeTime, float destinationAlpha)
        {
            // The start alpha is the opposite end from the target, so a fade to 0 starts at 1 and
            // a fade to 1 starts at 0, whatever the current alpha. A fadeTime of 0 or less skips
            // the loop and sets the target at once.
            float sourceAlpha = 1 - Mathf.Clamp01(destinationAlpha);
            float time = 0;
            while (time < fadeTime)
            {
                time += Time.deltaTime;
                currentAlpha = Mathf.Lerp(sourceAlpha, destinationAlpha, time / fadeTime);

                yield return null;
            }

            currentAlpha = destinationAlpha;
        }
        protected override IEnumerator FadeInRoutine(float fadeTime, bool isSceneLoad)
        {
            //in the Oculus build, wait a couple of seconds after a scene load before we fade in
            //to give the player a chance to recenter if they need to
            if (isSceneLoad)
            {
                yield return new WaitForSeconds(2f);
            }
            
            if (OnFadeInBegin != null)
            {
                OnFadeInBegin();
            }

            yield return StartCoroutine(FadeOverlayRoutine(fadeTime, 0.0f));

            // Cleared before OnFadeInComplete runs, so listeners see no fade-in in progress.
            fadeInCoroutine = null;

            if (OnFadeInComplete != null)
            {
                OnFadeInComplete();
            }
        }
        protected override IEnumerator FadeOutRoutine(float fadeTime, bool isSceneLoad)
        {
            yield return StartCoroutine(FadeOverlayRoutine(fadeTime, 1.0f));

            fadeOutCoroutine = null;

            if (OnFadeOutComplete != null)
            {
                OnFadeOutComplete();
            }
        }
    }
}
