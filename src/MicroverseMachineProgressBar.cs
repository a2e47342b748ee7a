/*
 * Eases a progress display toward a clamped 0–1 target by a fixed step per frame, mapping each
 * intermediate value onto UV scroll offsets and a cap rotation. While an animation is running,
 * SetProgressPercentage only moves the target, so one coroutine serves repeated calls.
 */
using UnityEngine;
using System.Collections;
using LanlaLin;

public class MicroverseMachineProgressBar : MonoBehaviour
{
    [SerializeField] private MeshRenderer progressMesh;

    [Header("Cap")]
    [SerializeField] private MeshRenderer capMesh;
    [SerializeField] private float minCapRotation;
    [SerializeField] private float maxCapRotation;

    [Header("UVScroll")]
    [SerializeField] private UVScroll uvScroll;
    [SerializeField] private float minUVScroll;
    [SerializeField] private float maxUVScroll;

    [SerializeField] private float updateSpeed = 0.01f;

    private float currentProgress;
    private float targetProgress;
    private bool isUpdating;

    private void OnDisable()
    {
        if(isUpdating)
        {
            // Disabling stops the coroutine, so the display snaps to the target and the flag is
            // cleared to let the next call start a fresh one.
            SetCurrentProgress(targetProgress);
            isUpdating = false;
        }
    }

    public void SetProgressPercentage(float percent)
    {
        targetProgress = Mathf.Clamp(percent, 0, 1.0f);

        if(!isUpdating)
        {
            StartCoroutine(SetProgressInternal());
        }
    }

    private void SetCurrentProgress(float percent)
    {
        // manualX runs from 1.0 at 0% to 0.01 at 100%, e.g. 0.505 at 50%.
        uvScroll.manualX = Mathf.Lerp(1.0f, 0.01f, percent);
        uvScroll.manualY = Mathf.Lerp(minUVScroll, maxUVScroll, percent);
        capMesh.transform.localEulerAngles = new Vector3(capMesh.transform.localEulerAngles.x, Mathf.Lerp(minCapRotation, maxCapRotation, percent), capMesh.transform.localEulerAngles.z);

        currentProgress = percent;
    }

    private IEnumerator SetProgressInternal()
    {
        isUpdating = true;

        // Stops once within one step of the target without snapping to it; 0 to 0.05 with step
        // 0.01 takes about five frames.
        while(Mathf.Abs(currentProgress - targetProgress) >= updateSpeed)
        {
            SetCurrentProgress(currentProgress + updateSpeed * Mathf.Sign(targetProgress - currentProgress));

            yield return null;
        }

        isUpdating = false;
    }

    public void ResetBar()
    {
        SetProgressPercentage(0);
    }
}
