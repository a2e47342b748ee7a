using System.Collections;
using UnityEngine;

namespace LanlaLin
{
    // Holds an item nearly still in a stasis field by giving its body high drag; leaving, the body gets its own
    // drag back, at once or eased over releaseTime.
    public class StasisFieldItem : MonoBehaviour
    {
        [SerializeField]
        private float releaseTime = 0.5f;

        private Rigidbody body;
        private float ownDrag;
        private float ownAngularDrag;
        private bool isInStasis;
        private Coroutine releaseRoutine;

        public void ActivateStasis(float drag, float angularDrag)
        {
            if (body == null && (body = GetComponent<Rigidbody>()) == null)
            {
                return;
            }
            // Interrupting an eased release keeps the drag the body had before the stasis.
            if (releaseRoutine != null)
            {
                StopCoroutine(releaseRoutine);
                releaseRoutine = null;
            }
            else if (!isInStasis)
            {
                ownDrag = body.drag;
                ownAngularDrag = body.angularDrag;
            }
            isInStasis = true;
            body.drag = drag;
            body.angularDrag = angularDrag;
        }

        public void DeactivateStasis()
        {
            DeactivateStasis(true);
        }

        // Not immediate, the drag eases back, so right after this call the body still has the stasis drag.
        public void DeactivateStasis(bool immediate)
        {
            if (!isInStasis || body == null)
            {
                return;
            }
            isInStasis = false;
            if (immediate || releaseTime <= 0f || !isActiveAndEnabled)
            {
                RestoreDrag();
            }
            else
            {
                releaseRoutine = StartCoroutine(ReleaseAsync());
            }
        }

        private IEnumerator ReleaseAsync()
        {
            float drag = body.drag;
            float angularDrag = body.angularDrag;
            for (float t = 0f; t < releaseTime; t += Time.deltaTime)
            {
                body.drag = Mathf.Lerp(drag, ownDrag, t / releaseTime);
                body.angularDrag = Mathf.Lerp(angularDrag, ownAngularDrag, t / releaseTime);
                yield return null;
            }
            releaseRoutine = null;
            RestoreDrag();
        }

        private void RestoreDrag()
        {
            if (releaseRoutine != null)
            {
                StopCoroutine(releaseRoutine);
                releaseRoutine = null;
            }
            body.drag = ownDrag;
            body.angularDrag = ownAngularDrag;
        }
    }
}
