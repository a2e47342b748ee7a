/*
 * A singleton full-view fader that tints this mesh's material over time. Awake keeps the first
 * instance and destroys later duplicates. Start caches the material, waits until the head object
 * exists, then parents itself to it. Fade cancels any running fade and starts a coroutine that
 * lerps between clear and the target colour.
 */
namespace LanlaLin
{
    using System.Collections;
    using UnityEngine;

    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    public class ScreenFaderCustom : MonoBehaviour
    {
        public static ScreenFaderCustom Instance
        {
            get
            {
                return instance;
            }
        }

        private void Awake()
        {
            // Only the first instance survives; any later copy destroys its whole GameObject.
            if (instance != this && instance != null)
            {
                Destroy(gameObject);
                Debug.LogWarning("Destroyed An Additional ScreenFaderCustom");
                return;
            }

            instance = this;
        }

        private IEnumerator Start()
        {
            m_renderer = GetComponent<MeshRenderer>();
            mat = m_renderer.material;
            // Polls once per frame because the head may not exist yet.
            while (LanlaLinStorage.Instance.MasterHMDAndInputController.Head == null)
            {
                yield return null;
            }

            transform.parent = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform;
            // Only position is reset; the fader keeps whatever local rotation it had.
            transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (Input.GetKeyDown(testKey) && Application.isEditor)
            {
                Fade(this.testDuration, testTargetColor, true, true);
            }
        }

        public void Fade(float duration, Color targetColor, bool fadeInColor, bool returnToClear)
        {
            // A new fade cancels the old one midway, leaving the colour wherever it had reached.
            if (fadeRoutine != null)
            {
                base.StopCoroutine(fadeRoutine);
            }

            fadeRoutine = base.StartCoroutine(FadeRoutine(duration, targetColor, fadeInColor, returnToClear));
        }

        private IEnumerator FadeRoutine(float duration, Color targetColor, bool fadeInColor, bool returnToClear)
        {
            // Starting below zero only shifts the first step, since Color.Lerp clamps t. With
            // duration 0.25 and 0.02 s frames, t goes -0.02, 0.06, 0.14, and reaches 1 after about
            // 13 frames.
            float t = -Time.deltaTime;
            while (t < 1f)
            {
                t = Mathf.Min(t + Time.deltaTime / duration, 1f);
                mat.color = fadeInColor ? Color.Lerp(Color.clear, targetColor, t) : Color.Lerp(targetColor, Color.clear, t);
                yield return null;
            }

            // Holds the final colour for one more frame before the optional reset to clear.
            yield return null;
            if (returnToClear)
            {
                mat.color = Color.clear;
                yield break;
            }

            yield break;
        }

        [SerializeField]
        private KeyCode testKey;

        [SerializeField]
        private Color testTargetColor;

        [SerializeField]
        private float testDuration = 0.25f;

        private static ScreenFaderCustom instance;

        private MeshRenderer m_renderer;

        private Material mat;

        /// <summary>
        /// Handle to the running fade, so Fade can stop it.
        /// </summary>
        private Coroutine fadeRoutine;
    }
}
