/*
 * Drives one block: Setup places its mesh child just inside the block along a direction, Open and
 * Close slide that mesh outward or back in coroutines, with a small random wobble while opening,
 * and LockIn parents the block to a root and strips its interaction components. While held, the
 * block's rotation is recorded every LateUpdate, and on attach that rotation is restored and
 * snapped to right angles. Awake must fill grabbable and attachable before OnEnable subscribes to
 * their events.
 */
using UnityEngine;
using System.Collections;
using LanlaLin;

public class MeeseeksBoxBlock : MonoBehaviour {

	public const float SIZE = 0.1f;
	public const float HALF_SIZE = 0.05f;

	[SerializeField]
	private MeshFilter meshFilter;
	[SerializeField]
	private float openDuration = 0.75f;
	[SerializeField]
	private float closeDuration = 0.25f;
	[SerializeField]
	private float closedDistance = 0.001f;
	[SerializeField]
	private float openDistance = 0.005f;

	private Vector3 direction;
	private GrabbableItem grabbable;
	private AttachableItem attachable;
	private Quaternion prevRot;

	private void Awake()
	{
		grabbable = GetComponent<GrabbableItem>();
		attachable = GetComponent<AttachableItem>();
	}

	private void OnEnable()
	{
		grabbable.OnGrabbed += Grabbed;
		attachable.OnAttach += Attached;
	}


	private void OnDisable()
	{
		grabbable.OnGrabbed -= Grabbed;
		attachable.OnAttach -= Attached;
	}

	public void Setup(Mesh mesh, Vector3 direction)
	{
		this.direction = direction;
		meshFilter.sharedMesh = mesh;
		// The offset is -HALF_SIZE plus the gap along direction, so with the default 0.001 gap the
		// mesh sits at direction × -0.049.
		meshFilter.transform.localPosition = direction * (-HALF_SIZE + closedDistance);
		GetComponent<HighlightableMeshController>().ForceRefreshMeshes(true);
	}

	public void BecomeIndependent(Vector3 splitVelocity)
	{
		GetComponent<AttachableItem>().Detach(false, true);
		GetComponent<Rigidbody>().velocity = splitVelocity;
		GetComponent<GrabbableItem>().enabled = true;
	}

	public void Open()
	{
		// Cancelling a running open or close first keeps two animations from writing the mesh
		// position at once.
		StopAllCoroutines();
		StartCoroutine(OpenAsync());
	}

	IEnumerator OpenAsync()
	{
		Transform meshTransform = meshFilter.transform;
		float progress = 0;
		float jitterBuffer = 0;
		while (progress < 1)
		{
			// Progress grows by frame time over openDuration, so with 0.75 s it passes 1 after
			// roughly 0.75 s; the last frame can overshoot, which is why the exact open pose is
			// set after the loop.
			progress += Time.deltaTime / openDuration;
			jitterBuffer += Time.deltaTime;
			meshTransform.localPosition = direction * (-HALF_SIZE + Mathf.Lerp(closedDistance, openDistance, progress));
			// Comparing against HALF_SIZE means a new tilt of up to 1.5 degrees per axis is picked
			// about every 0.05 s of frame time.
			if (jitterBuffer >= HALF_SIZE)
			{
				jitterBuffer -= HALF_SIZE;
				meshTransform.localEulerAngles = 1.5f * new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
			}
			yield return null;
		}
		meshTransform.localPosition = direction * (-HALF_SIZE + openDistance);
		// Clears the last random tilt left by opening.
		meshTransform.localRotation = Quaternion.identity;
		yield break;
	}

	public void Close()
	{
		StopAllCoroutines();
		StartCoroutine(CloseAsync());
	}

	IEnumerator CloseAsync()
	{
		Transform meshTransform = meshFilter.transform;
		float progress = 0;
		while (progress < 1)
		{
			progress += Time.deltaTime / closeDuration;
			meshTransform.localPosition = direction * (-HALF_SIZE + Mathf.Lerp(openDistance, closedDistance, progress));
			yield return null;
		}
		meshTransform.localPosition = direction * (-HALF_SIZE + closedDistance);
		meshTransform.localRotation = Quaternion.identity;
		yield break;
	}

	public void LockIn(Transform rootTransform)
	{
		StopAllCoroutines();
		// Passing true keeps the block's world pose while reparenting.
		transform.SetParent(rootTransform, true);
		Transform meshTransform = meshFilter.transform;
		meshTransform.localPosition = direction * (-HALF_SIZE + closedDistance);
		meshTransform.localRotation = Quaternion.identity;
		Destroy(grabbable);
		Destroy(attachable);
		Destroy(GetComponent<HighlightableMeshController>());
		Destroy(GetComponent<InteractableColliderPointer>());
	}

	void LateUpdate() 
	{
		// Recording the rotation every frame in hand lets Attached restore the last held rotation.
		if (grabbable.IsCurrInHand)
		{
			prevRot = transform.rotation;
		}
	}

	void Grabbed(GrabbableItem grabbable)
	{
		prevRot = transform.rotation;
	}

	void Attached(AttachableItem obj, AttachablePoint point)
	{
		transform.rotation = prevRot;
		Vector3 eulers = transform.localEulerAngles;
		// Each local angle rounds to the nearest multiple of 90, e.g. 100 becomes 90 and 137
		// becomes 180.
		eulers.x = Mathf.Round(eulers.x / 90f) * 90f;
		eulers.y = Mathf.Round(eulers.y / 90f) * 90f;
		eulers.z = Mathf.Round(eulers.z / 90f) * 90f;
		transform.localEulerAngles = eulers;
	}
}
