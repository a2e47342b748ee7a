using UnityEngine;

namespace LanlaLin
{
    // The selection outline of one mesh: a renderer (a MeshRenderer, or a SkinnedMeshRenderer for skinned meshes)
    // that draws a copy of the mesh with the outline material, shown while the item is selected.
    public class ModelOutlineContainer : MonoBehaviour
    {
        [SerializeField]
        private Renderer modelRenderer;

        public Renderer ModelRenderer { get { return modelRenderer != null ? modelRenderer : (modelRenderer = FindRenderer()); } }

        public bool IsSkinned { get { return ModelRenderer is SkinnedMeshRenderer; } }

        public void SetMesh(Mesh mesh)
        {
            MeshFilter filter = ModelRenderer.GetComponent<MeshFilter>();
            if (filter == null)
            {
                filter = ModelRenderer.gameObject.AddComponent<MeshFilter>();
            }
            filter.sharedMesh = mesh;
        }

        // In the engine the copy would also take the source's bones; the stand-in renderer has none.
        public void SetMeshSkinned(Mesh mesh, SkinnedMeshRenderer source)
        {
            SkinnedMeshRenderer skinned = ModelRenderer as SkinnedMeshRenderer;
            if (skinned != null)
            {
                skinned.sharedMesh = mesh;
            }
        }

        public void SetEnableRenderer(bool isEnabled)
        {
            ModelRenderer.enabled = isEnabled;
        }

        // A container made without art gets a plain mesh renderer, hidden until selected as the outline prefab's is.
        private Renderer FindRenderer()
        {
            Renderer found = GetComponentInChildren<Renderer>(true);
            if (found == null)
            {
                found = gameObject.AddComponent<MeshRenderer>();
                found.enabled = false;
            }
            return found;
        }
    }
}
