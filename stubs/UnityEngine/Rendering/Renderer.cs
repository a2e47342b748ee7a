// Stand-in for the engine's Renderer: materials (copied per renderer on first access to material/materials, as the engine does), enabled and world bounds; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] materialArray = new Material[0];
        // Which slots hold a copy made by this renderer; a clone of the object starts without any, so it makes its own.
        [NonSerialized] bool[] instanced = new bool[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return materialArray.Length > 0 ? materialArray[0] : null; }
            set { SetSlot(0, value, false); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])materialArray.Clone(); }
            set
            {
                materialArray = (Material[])value.Clone();
                instanced = new bool[materialArray.Length];
            }
        }

        public Material material
        {
            get { return materialArray.Length > 0 ? Instance(0) : null; }
            set { SetSlot(0, value, true); }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < materialArray.Length; i++)
                {
                    Instance(i);
                }
                return (Material[])materialArray.Clone();
            }
            set
            {
                materialArray = (Material[])value.Clone();
                instanced = new bool[materialArray.Length];
                for (int i = 0; i < instanced.Length; i++)
                {
                    instanced[i] = true;
                }
            }
        }

        // The world box of the mesh drawn, or a unit box at the position when there is none.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = DrawnMesh();
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.one);
                }
                Bounds local = mesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                    world.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return world;
            }
        }

        internal virtual Mesh DrawnMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter == null ? null : filter.sharedMesh;
        }

        void SetSlot(int index, Material value, bool isInstance)
        {
            if (materialArray.Length <= index)
            {
                Array.Resize(ref materialArray, index + 1);
            }
            if (instanced.Length < materialArray.Length)
            {
                Array.Resize(ref instanced, materialArray.Length);
            }
            materialArray[index] = value;
            instanced[index] = isInstance;
        }

        Material Instance(int index)
        {
            if (instanced.Length < materialArray.Length)
            {
                Array.Resize(ref instanced, materialArray.Length);
            }
            Material shared = materialArray[index];
            if (!instanced[index] && shared != null)
            {
                Material copy = new Material(shared);
                copy.name = shared.name + " (Instance)";
                materialArray[index] = copy;
                instanced[index] = true;
            }
            return materialArray[index];
        }
    }
}
