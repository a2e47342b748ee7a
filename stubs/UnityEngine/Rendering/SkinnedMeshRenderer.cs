// Stand-in for the engine's SkinnedMeshRenderer: its mesh and blend shape weights are kept; nothing is skinned or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        List<float> blendShapeWeights = new List<float>();

        public Mesh sharedMesh { get; set; }

        internal override Mesh DrawnMesh()
        {
            return sharedMesh;
        }

        // Weights are kept per blend shape index; an index below zero (a name the mesh lacks) names no shape.
        public void SetBlendShapeWeight(int index, float value)
        {
            if (index < 0)
            {
                return;
            }
            while (blendShapeWeights.Count <= index)
            {
                blendShapeWeights.Add(0f);
            }
            blendShapeWeights[index] = value;
        }

        public float GetBlendShapeWeight(int index)
        {
            return index >= 0 && index < blendShapeWeights.Count ? blendShapeWeights[index] : 0f;
        }
    }
}
