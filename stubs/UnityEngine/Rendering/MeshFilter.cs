// Stand-in for the engine's MeshFilter: holds the mesh of a renderer, copying the shared mesh on first access to mesh, as the engine does.
using System;

namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        Mesh shared;
        // A copy made by this filter; a clone of the object starts without one, so it makes its own.
        [NonSerialized] Mesh instance;

        public Mesh sharedMesh
        {
            get { return shared; }
            set { shared = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (instance == null || instance != shared)
                {
                    if (shared == null)
                    {
                        instance = new Mesh();
                    }
                    else
                    {
                        instance = Instantiate(shared);
                        instance.name = shared.name + " Instance";
                    }
                    shared = instance;
                }
                return instance;
            }
            set
            {
                shared = value;
                instance = value;
            }
        }
    }
}
