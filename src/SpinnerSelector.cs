/*
 * Spins a wheel about its local x axis and reports which face ends up nearest a selection point.
 * SpinAsync starts Spin, which runs at startSpeed for a random time. StopSpinner then eases the
 * speed down and keeps the wheel turning until its angle is within buffer degrees of a face angle.
 * Update applies the rotation and plays a click each time the wheel turns one face's worth.
 * spinRoutine allows only one spin at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class SpinnerSelector : MonoBehaviour 
{
	public int SelectedFace
	{
		get
		{
			// Returns the index of the face closest to selectionPoint; ties keep the lower index,
			// and an empty faces array returns 0.
			int bestFaceIndex = 0;
			float bestDist = Mathf.Infinity;
			for (int i = 0; i < faces.Length; i++)
			{
				float dist = Vector3.Distance( selectionPoint.position, faces[i].position );
				if ( dist < bestDist )
				{
					bestDist = dist;
					bestFaceIndex = i;
				}
			}
			return bestFaceIndex;	
		}
	}

	public bool IsSpinning { get { return isSpinning; } }

	[Header("Debug Controls")]
	[SerializeField]
	private bool startSpin;
	[Header("References")]
	[SerializeField]
	private Transform spinner;
	[SerializeField]
	private UVScroll lightsUVScroll;
	[Tooltip("The Center Point For Each Face")]
	[Space]
	[SerializeField]
	private Transform[] faces;
	[SerializeField]
	private Transform selectionPoint;
	[SerializeField]
	private AudioClip[] spinnerClickSounds;
	private float[] faceAngles;
	private float currentSpeed;
	private bool isSpinning;
	private Coroutine spinRoutine;
	private Quaternion lastRotation;
	[Header("Spinner Config")]
	[SerializeField]
	private float startSpeed = 8.0f;
	[SerializeField]
	private float spinDurationMin = 4.0f;
	[SerializeField]
	private float spinDurationMax = 6.0f;
	private float buffer = 3.0f;
	private float slowDownDuration = 5.0f;

	// Use this for initialization
	void Start () 
	{
		lastRotation = spinner.localRotation;
		faceAngles = new float[faces.Length];
		for (int i = 0; i < faces.Length; i++)
		{
			// This uses integer division: 8 faces give angles 0, 45, ..., 315, while 7 faces give
			// a step of 51.
			faceAngles[i] = (360 / faces.Length) * i;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (startSpin)
		{
			startSpin = false;
			SpinAsync();
		}

        if (isSpinning)
        {
            // Speed is applied in degrees per frame, not scaled by deltaTime, so the spin rate
            // follows the frame rate.
            spinner.Rotate(Vector3.right * currentSpeed);
            if (Quaternion.Angle(spinner.localRotation, lastRotation) >= (360 / faces.Length))
            {
                lastRotation = spinner.localRotation;
                AudioManager.Instance.Play(spinnerClickSounds[Random.Range(0, spinnerClickSounds.Length)], this.transform, 1.0f, 1.0f);
            }
        }
	}

	public Coroutine SpinAsync()
	{
		if (spinRoutine != null)
		{
			Debug.LogError("Tried to start a spin while spin was in progress");
			return null;
		}
		return spinRoutine = StartCoroutine(Spin());
	}

	IEnumerator Spin()
	{
		isSpinning = true;
		currentSpeed = startSpeed;
		lightsUVScroll.enabled = true;

		yield return new WaitForSeconds(Random.Range(spinDurationMin, spinDurationMax));

		yield return StartCoroutine(StopSpinner());
		lightsUVScroll.enabled = false;
		spinRoutine = null;
	}

	IEnumerator StopSpinner()
	{
		float startTime = Time.time;
		float ratio = 0.0f;

		while(ratio < 1.0f)
		{
			ratio = (Time.time - startTime) / slowDownDuration;
			// Speed eases from 5 down to 0.175 degrees per frame regardless of startSpeed; Lerp
			// clamps ratios above 1.
			currentSpeed = Mathf.Lerp(5, 0.175f, ratio);
			yield return null;
		}		

		while(isSpinning)
		{
			Vector3 fwd = spinner.localRotation * Vector3.forward;
			float curAngle = Mathf.Repeat(Mathf.Atan2(-fwd.y, fwd.z) * Mathf.Rad2Deg, 360.0f);
			for(int i = 0; i < faceAngles.Length; i++)
			{
				if(curAngle < faceAngles[i] + buffer && curAngle > faceAngles[i] - buffer)
				{
					isSpinning = false;
				}
			}
			yield return null;
		}


		Debug.Log("Selection Is: " + SelectedFace);
		
	}
}
