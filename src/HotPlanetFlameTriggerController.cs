/*
 * Trigger that sets things alight: a matching head item is ignited through its controller,
 * fire-fruit items are skipped, and any other rigidbody gets a pooled mesh-shaped flame effect on
 * each visible mesh. Effects are tracked by mesh filter instance id so each mesh burns once, and
 * leaving the trigger stops them and returns them to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

using LanlaLin;

public class HotPlanetFlameTriggerController : MonoBehaviour
{
	[SerializeField]
	private Material highlightMaterial;

	[SerializeField]
	private WorldItemData youseeksHeadData;

	[SerializeField]
	private WorldItemData fireFruitData;

	[SerializeField]
	private ParticleSystem fireFxPrefab;
	private ObjectPool<ParticleSystem> fireFxPool;

	/// <summary>
	/// Maps a mesh filter's instance id to the flame effect playing on it.
	/// </summary>
	private Dictionary<int,ParticleSystem> inflamedPair = new Dictionary<int,ParticleSystem> ();

	private void Awake () {
		// Pool of flame effects made from the prefab with a size argument of 20, under this
		// transform.
		fireFxPool = new ObjectPool<ParticleSystem> (fireFxPrefab, 20, true, true, transform, Vector3.zero);
	}

	// Custom Functions
	private void OnTriggerEnter(Collider col)
	{
		if (col.attachedRigidbody == null) {
			return;
		}

		WorldItem item = col.attachedRigidbody.GetComponent<WorldItem>();
		// Heads return after igniting, so they never get mesh flames.
		if (item && item.Data == youseeksHeadData) {
			YouseeksHeadController head = col.attachedRigidbody.GetComponent<YouseeksHeadController> ();
			if (head) {
				head.Ignite ();
			} else {
				Debug.LogWarning("Found a YouseeksHead but was unable to find a HeadController??");
			}
			return;
		}
		if (item && item.Data == fireFruitData) {
			return;
		}

		GameObject go = col.attachedRigidbody.gameObject;
		MeshFilter[] filters = go.GetComponentsInChildren<MeshFilter> ();
		for (int i = 0; i < filters.Length; i++) {
			// Skips meshes already burning, which also keeps Add below from throwing on a
			// duplicate key.
			if (inflamedPair.ContainsKey (filters [i].GetInstanceID ())) {
				continue;
			}

			var renderer = filters [i].GetComponent<MeshRenderer> ();
			// Disabled, inactive and highlight-material meshes get no flame.
			if (renderer == null || renderer.enabled == false || renderer.gameObject.activeInHierarchy == false || renderer.sharedMaterial == highlightMaterial) {
				continue;
			}

			ParticleSystem fx = fireFxPool.Fetch(filters[i].transform.position, filters[i].transform.rotation, false, Vector3.one);
			ParticleSystem.ShapeModule pShape = fx.shape;
			pShape.enabled = true;
			// Emission shape set to the mesh, so particles spawn over its surface.
			pShape.shapeType = ParticleSystemShapeType.Mesh;
			pShape.mesh = filters [i].sharedMesh;
			fx.Play ();
			// Parented to the burning object so the flame moves with it.
			fx.transform.SetParent (go.transform);

			inflamedPair.Add (filters [i].GetInstanceID (), fx);
		}
	}

	private void OnTriggerExit(Collider col)
	{
		if (col.attachedRigidbody == null) {
			return;
		}

		GameObject go = col.attachedRigidbody.gameObject;
		MeshFilter[] filters = go.GetComponentsInChildren<MeshFilter> ();
		for (int i = 0; i < filters.Length; i++) {
			ParticleSystem fx;
			if (inflamedPair.TryGetValue (filters [i].GetInstanceID (), out fx)) {
				// The effect can be destroyed along with the object it was parented to, so only a
				// live one is returned; the entry is removed either way.
				if (fx != null) {
					fx.Stop ();
					// Reparented back here before release, undoing the SetParent from entry.
					fx.transform.SetParent (this.transform);
					fireFxPool.Release (fx);
				}
				inflamedPair.Remove (filters [i].GetInstanceID ());
			}
		}

	}
}
