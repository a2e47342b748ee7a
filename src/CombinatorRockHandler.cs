/*
 * Turns the secondary ingredient into a crystal rock. A Replica of the rock prefab is created
 * under the transient scene root, uses RockyMesh as its mesh processor and copies the ingredient's
 * model. The result is then tagged with the crystal item data. If the secondary object has no
 * PickupableItem on its root, no rock is made and null is returned.
 */
using LanlaLin;
using UnityEngine;
using System.Collections.Generic;

public class CombinatorRockHandler : CombinatorCombinationHandler {
	[SerializeField]
	private Replica rockPrefab;
	[SerializeField]
	private WorldItemData crystalObjectData;
	/// <summary>
	/// Cache from source mesh to its rocky version, read and filled by GetRockyMesh.
	/// </summary>
	private Dictionary<Mesh, Mesh> rockyMeshes = new Dictionary<Mesh, Mesh>();
	
	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
		PickupableItem secondaryPickupable = ingredientInfo.secondaryGameObject.GetComponent<PickupableItem>();

		if(secondaryPickupable != null){
			Replica rockItem = MakeRock(secondaryPickupable.transform, secondaryPickupable.transform);
			WorldItem rockWorldItem = rockItem.GetComponent<WorldItem>();
			// Needs a WorldItem on the rock prefab's root.
			rockWorldItem.ManualSetData(crystalObjectData);

			return rockItem.gameObject;
		}

		return null;

	}

	public Replica MakeRock(Transform model, Transform modelBase){
		Replica rockReplica = GameObject.Instantiate(rockPrefab);
		rockReplica.transform.SetParent(this.GetTransientSceneRoot());
		rockReplica.SetMeshProcessor(RockyMesh);

		rockReplica.CopyModels(modelBase, new Transform[]{ model });

		return rockReplica;
	}

	/// <summary>
	/// Returns the cached rocky mesh, building and storing one when there is no entry or the stored
	/// value is null.
	/// </summary>
	private Mesh GetRockyMesh(Mesh mesh){

		Mesh rocky = null;

		rockyMeshes.TryGetValue(mesh, out rocky);
		if(rocky == null){
			rocky = RockyMesh(mesh);
			rockyMeshes[mesh] = rocky;
		}

		return rocky;
	}

	private Mesh RockyMesh(Mesh mesh){
		Mesh rocky = new Mesh();

		Vector3[] vertices = mesh.vertices;
		int[] triangles = mesh.triangles;
		
		Vector3[] newVertices = new Vector3[triangles.Length];
		int[] newTriangles = new int[newVertices.Length];
		Vector3[] newNormals = new Vector3[newVertices.Length];

		// Jitters each vertex by up to 0.0025 units. Seeding Random from the position's hash gives
		// vertices at the same spot the same offset, so split seams stay joined and repeat runs
		// give the same shape. This also leaves the global Random state reseeded.
		for(int i = 0; i < vertices.Length; i++){
			Random.InitState(vertices[i].GetHashCode());
			vertices[i] += (Random.insideUnitSphere * 0.0025f);
		}

		// Unshares vertices so each triangle corner gets its own vertex: 12 indices become 12
		// vertices with indices 0 to 11. This lets every face carry its own normal.
		for(int i = 0; i < triangles.Length; i++){
			newVertices[i] = vertices[triangles[i]];
			newTriangles[i] = i;
		}
		
		Vector3 normal = Vector3.zero;
		// All three corners of a face take the cross product of its two edges, which gives flat,
		// faceted shading.
		for(int i = 0; i < newVertices.Length / 3; i++){
			normal = Vector3.Cross(newVertices[(i * 3) + 1] - newVertices[(i * 3) + 0], newVertices[(i*3) + 2] - newVertices[(i*3)+0]);
			newNormals[(i * 3) + 0] = normal;
			newNormals[(i * 3) + 1] = normal;
			newNormals[(i * 3) + 2] = normal;
		}
		
		rocky.vertices = newVertices;
		rocky.triangles = newTriangles;
		rocky.normals = newNormals;
		rocky.RecalculateBounds();

		return rocky;
	}
}
