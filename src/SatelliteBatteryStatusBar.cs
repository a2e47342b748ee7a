/*
 * Moves a progress mesh between an empty and a full marker to show the charge of a battery
 * attached to a point. Attaching a battery sets the target from its charge percentage. Detaching
 * it, or attaching anything else, sets the target to zero. A single coroutine steps the current
 * value toward the target by a fixed amount each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;

public class SatelliteBatteryStatusBar : MonoBehaviour {
    [SerializeField]
    private MeshRenderer progressMesh;

    [SerializeField]
    private AttachablePoint attachablePoint;

    [SerializeField]
    private Transform empty;
    private Vector3 emptyPoint;

    [SerializeField]
    private Transform full;
    private Vector3 fullPoint;

    [SerializeField]
    private float updateSpeed = 0.01f;

    private float currentProgress = 0f;
    private float targetProgress = 0f;

    private bool isUpdating = false;

    private void OnEnable() {
        // The marker world positions are captured on enable, so later movement of the markers is
        // not followed.
        emptyPoint = empty.position;
        fullPoint = full.position;
        attachablePoint.OnObjectWasAttached += AttachablePoint_OnObjectWasAttached;
        attachablePoint.OnObjectWasDetached += AttachablePoint_OnObjectWasDetached;
    }

    private void OnDisable() {
        attachablePoint.OnObjectWasAttached -= AttachablePoint_OnObjectWasAttached;
        attachablePoint.OnObjectWasDetached -= AttachablePoint_OnObjectWasDetached;
    }

    private void AttachablePoint_OnObjectWasDetached(AttachablePoint point, AttachableItem item) {
        ResetBar();
    }

    private void AttachablePoint_OnObjectWasAttached(AttachablePoint point, AttachableItem item) {
        var batt = item.GetComponent<MicroverseBatteryController>();
        if(batt != null) {
            SetProgressPercentage(batt.CurrentChargePercentage);
        } else {
            ResetBar();
        }
    }

    private void SetProgressPercentage(float percent) {
        // Percent is clamped to 0–1. If a coroutine is already running, it simply chases the new
        // target.
        targetProgress = Mathf.Clamp(percent, 0f, 1f);
        if(!isUpdating) {
            StartCoroutine(SetProgressInternal());
        }
    }

    private void SetCurrentProgress(float percent)
    {
        progressMesh.transform.position = Vector3.Lerp(emptyPoint, fullPoint, percent);
        currentProgress = percent;
    }

    private IEnumerator SetProgressInternal() {
        isUpdating = true;
        // Moves one updateSpeed step per frame until within one step of the target. Going from 0
        // to 0.5 at 0.01 takes 50 frames, so the bar can stop up to one step short.
        while(Mathf.Abs(currentProgress - targetProgress) >= updateSpeed) {
            SetCurrentProgress(currentProgress + (updateSpeed * Mathf.Sign(targetProgress - currentProgress)));
            yield return null;
        }
        isUpdating = false;
    }

    public void ResetBar() {
        SetProgressPercentage(0f);
    }
}
