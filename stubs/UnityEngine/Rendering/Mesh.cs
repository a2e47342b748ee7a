// Stand-in for the engine's Mesh: vertex, triangle and normal arrays with real bounds and normals; nothing is uploaded.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        int[] triangleArray = new int[0];
        Vector3[] normalArray = new Vector3[0];
        // Names of the blend shapes the mesh carries; meshes built in code have none.
        internal List<string> blendShapeNames = new List<string>();

        public Mesh()
        {
            name = "";
        }

        public Bounds bounds { get; set; }

        public int vertexCount
        {
            get { return vertexArray.Length; }
        }

        // The arrays are copies, as in the engine: changing one changes the mesh only when it is assigned back.
        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set
            {
                foreach (int index in triangleArray)
                {
                    if (index >= value.Length)
                    {
                        Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                        return;
                    }
                }
                vertexArray = (Vector3[])value.Clone();
            }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            set
            {
                foreach (int index in value)
                {
                    if (index < 0 || index >= vertexArray.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                }
                triangleArray = (int[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalArray.Clone(); }
            set { normalArray = (Vector3[])value.Clone(); }
        }

        // Assigning triangles recalculates the bounds; assigning vertices does not, as in the engine.
        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (Vector3 v in vertexArray)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        public int GetBlendShapeIndex(string blendShapeName)
        {
            return blendShapeNames.IndexOf(blendShapeName);
        }
    }
}
