/*
 * Turns a copy of the secondary ingredient into a crystal. The copy's meshes are rebuilt with
 * faceted triangles and given a single crystal material, components outside a whitelist are
 * stripped through the combinator, and the item data is replaced with the crystal data. Meshes
 * used by attach-point highlights, objects with outline containers and fluid surfaces keep their
 * look.
 */
using LanlaLin;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CombinatorCrystalHandler : CombinatorCombinationHandler {

    /// <summary>
    /// Renderers whose first material uses this shader are treated as fluid and skipped.
    /// </summary>
    private const string FLUID_SHADER_NAME = "LanlaLin/Container Fluid";

    [SerializeField]
    private Material crystalMaterial;

    [SerializeField]
    private CombinatorTypeWhiteList whitelist;

    [SerializeField]
    private WorldItemData crystalObjectData;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {

        // Runs on the original container before it is copied.
        if (ingredientInfo != null && ingredientInfo.secondaryGameObject != null) {
            CappedFluidContainer result = ingredientInfo.secondaryGameObject.GetComponent<CappedFluidContainer>();
            if (result != null) {
                result.OutsideFactorModifiedShapeOfContainer();
            }
        }

        GameObject instantiatedObject = GameObject.Instantiate(ingredientInfo.secondaryGameObject);
        if (instantiatedObject != null) {
            // Meshes named in any attach point's highlight list are dropped from this list below,
            // so they keep their geometry and materials.
            List<MeshFilter> meshFilters = instantiatedObject.GetComponentsInChildren<MeshFilter>(true).ToList();
            AttachablePoint[] attachables = instantiatedObject.GetComponentsInChildren<AttachablePoint>(true);
            List<MeshFilter> attachedMeshFilters = new List<MeshFilter>();
            for (int i = 0; i < attachables.Length; i++) {
                for (int j = 0; j < attachables[i].highlight.Length; j++) {
                    MeshFilter meshFilter = attachables[i].highlight[j].GetComponent<MeshFilter>();
                    if (meshFilter != null) {
                        attachedMeshFilters.Add(meshFilter);
                    }
                }
            }

            for (int i = 0; i < attachedMeshFilters.Count; i++) {
                if (meshFilters.Contains(attachedMeshFilters[i])) {
                    meshFilters.Remove(attachedMeshFilters[i]);
                }
            }

            for (int i = 0; i < meshFilters.Count; i++) {
                // Objects carrying an outline container are left untouched.
                if (meshFilters[i].GetComponent<ModelOutlineContainer>() == null) {
                    Renderer rendererObject = meshFilters[i].GetComponent<Renderer>();
                    if (rendererObject != null && rendererObject.material != null && rendererObject.material.shader.name == FLUID_SHADER_NAME) {
                        continue;
                    }
                    // The mesh property returns an instance owned by this filter, so the shared
                    // mesh asset isn't rewritten.
                    CrystallizeMesh(meshFilters[i].mesh);
                    if (rendererObject != null) {
                        // A renderer with several materials is cut down to a single slot holding
                        // the crystal material.
                        if (rendererObject.materials.Length > 1) {
                            rendererObject.materials = new Material[1] { crystalMaterial };
                        } else {
                            rendererObject.material = crystalMaterial;
                        }
                    } else {
                        Debug.LogWarning("GameObject " + meshFilters[i].gameObject.name + " has MeshFilter but no Renderer. Crystalization will skip this object. "
                            + "Continuing crystalization of " + instantiatedObject.name, instantiatedObject);
                    }
                }
            }

            // Strips components not in the whitelist, then sets the crystal data on the WorldItem
            // the copy must carry.
            combinator.RemoveComponents(instantiatedObject, whitelist);
            WorldItem world = instantiatedObject.GetComponent<WorldItem>();
            world.ManualSetData(crystalObjectData);

            return instantiatedObject;
        }
        return null;
    }

    /// <summary>
    /// Rebuilds the mesh in place so each triangle has its own three vertices and one face normal,
    /// giving flat facets; returns the same mesh.
    /// </summary>
    private Mesh CrystallizeMesh(Mesh mesh) {

        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;
        Vector3[] flatVertices = new Vector3[triangles.Length];
        int[] flatTriangles = new int[flatVertices.Length];
        Vector3[] flatNormals = new Vector3[flatVertices.Length];

        for (int i = 0; i < vertices.Length; i++) {

            // Seeding from the position's hash gives identical positions identical offsets, so
            // faces meeting at a point move together and no cracks open; this reseeds the global
            // Random state.
            UnityEngine.Random.InitState(vertices[i].GetHashCode());
            // Moves each vertex up to 0.0025 units in a random direction.
            vertices[i] += UnityEngine.Random.insideUnitSphere * 0.0025f;
        }

        // Unrolls the index list: a cube with 36 indices over 24 vertices becomes 36 vertices with
        // indices 0 to 35.
        for (int i = 0; i < triangles.Length; i++) {
            flatVertices[i] = vertices[triangles[i]];
            flatTriangles[i] = i;
        }

        Vector3 crossProduct = Vector3.zero;
        for (int i = 0; i < flatVertices.Length / 3; i++) {

            // The face normal is the cross product of the two edges leaving the first corner,
            // following the triangle's winding; all three corners share it.
            crossProduct = Vector3.Cross(flatVertices[i * 3 + 1] - flatVertices[i * 3], flatVertices[i * 3 + 2] - flatVertices[i * 3]);

            flatNormals[i * 3 + 0] = crossProduct;
            flatNormals[i * 3 + 1] = crossProduct;
            flatNormals[i * 3 + 2] = crossProduct;
        }

        mesh.vertices = flatVertices;
        mesh.triangles = flatTriangles;
        mesh.normals = flatNormals;
        // Bounds are recomputed because the vertices moved.
        mesh.RecalculateBounds();

        return mesh;
    }
}
