// Stand-in for TextMesh Pro's TextMeshPro, the world-space text component drawn by a MeshRenderer on its object.
using UnityEngine;

namespace TMPro
{
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }
    }
}
