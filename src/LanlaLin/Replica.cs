/*
 * Builds the copy in one pass of CopyModels: each renderer with a mesh, and with copyColliders
 * each non-trigger collider, becomes its own child of core, placed by Place from its source's pose
 * relative to the root. Meshes pass through Process, which caches results per source mesh, so
 * shared meshes stay shared in the copy. The parts list pairs each source with its copy, and
 * LateUpdate walks it to re-place copies while supportSyncing is on. Syncing does nothing until
 * CopyModels has set the root that placement measures from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // A copy of other objects' meshes (and optionally their solid colliders) under core. Each
    // copied part sits relative to core as its source sits relative to the root given to
    // CopyModels, so a core placed like the root shows the copy over the original.
    public class Replica : MonoBehaviour
    {
        /// <summary>
        /// Pairs a source transform with its copy; the renderer fields stay null for parts made for
        /// colliders.
        /// </summary>
        private class Part
        {
            public Transform Source;
            public Transform Copy;
            public Renderer SourceRenderer;
            public Renderer CopyRenderer;
        }

        public bool copyColliders = true;
        // False gives core the root's world scale, so the copy has the original's size; true keeps
        // core's own scale, one root unit per core unit.
        public bool normalizeScale = true;
        // Adds a Rigidbody to core when colliders were copied and it has none.
        public bool addSupports = true;
        // Makes the parts follow their sources (pose and renderer shown) every frame.
        public bool supportSyncing = false;
        public Transform core;
        public HideFlags replicaHideFlags = HideFlags.None;

        private Func<Mesh, Mesh> meshProcessor;
        private Dictionary<Mesh, Mesh> processedMeshes = new Dictionary<Mesh, Mesh>();
        private Transform sourceRoot;
        private List<Part> parts = new List<Part>();

        // Every mesh copied afterwards goes through processor, once per distinct mesh.
        public void SetMeshProcessor(Func<Mesh, Mesh> processor)
        {
            meshProcessor = processor;
            // Results from the previous processor are dropped so they are not reused for the new
            // one.
            processedMeshes.Clear();
        }

        public void CopyModels(Transform root, Transform[] models)
        {
            // With no core assigned, the copy is built under this object itself.
            if (core == null)
            {
                core = transform;
            }
            sourceRoot = root;
            if (!normalizeScale)
            {
                // Core's local scale is set so its world scale matches the root's: root lossy
                // scale (2, 2, 2) under a parent of (0.5, 0.5, 0.5) gives a local scale of (4, 4,
                // 4).
                Vector3 scale = root.lossyScale;
                if (core.parent != null)
                {
                    Vector3 parentScale = core.parent.lossyScale;
                    scale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
                }
                core.localScale = scale;
            }
            bool copiedCollider = false;
            foreach (Transform model in models)
            {
                // Inactive children are included, so hidden parts are copied too.
                foreach (Renderer sourceRenderer in model.GetComponentsInChildren<Renderer>(true))
                {
                    SkinnedMeshRenderer skinned = sourceRenderer as SkinnedMeshRenderer;
                    MeshFilter filter = sourceRenderer.GetComponent<MeshFilter>();
                    // A skinned mesh is put on a plain MeshRenderer, so the copy shows the mesh as
                    // stored rather than the animated pose; renderers with no mesh source are
                    // skipped.
                    Mesh mesh = skinned != null ? skinned.sharedMesh : (filter != null ? filter.sharedMesh : null);
                    if (mesh == null)
                    {
                        continue;
                    }
                    Part part = AddPart(sourceRenderer.transform);
                    part.Copy.gameObject.AddComponent<MeshFilter>().sharedMesh = Process(mesh);
                    part.SourceRenderer = sourceRenderer;
                    part.CopyRenderer = part.Copy.gameObject.AddComponent<MeshRenderer>();
                    part.CopyRenderer.sharedMaterials = sourceRenderer.sharedMaterials;
                    // Visibility is copied once here; only syncing updates it later.
                    part.CopyRenderer.enabled = sourceRenderer.enabled;
                }
                if (copyColliders)
                {
                    foreach (Collider collider in model.GetComponentsInChildren<Collider>(true))
                    {
                        if (!collider.isTrigger)
                        {
                            // A transform with both a renderer and a collider gets two separate
                            // copies. AddPart runs before the type check, so a collider of an
                            // uncopied type still leaves an empty placed child; the flag turns
                            // true once any collider copies.
                            copiedCollider |= CopyCollider(collider, AddPart(collider.transform).Copy.gameObject);
                        }
                    }
                }
            }
            if (addSupports && copiedCollider && core.GetComponent<Rigidbody>() == null)
            {
                core.gameObject.AddComponent<Rigidbody>();
            }
        }

        private void LateUpdate()
        {
            if (!supportSyncing || sourceRoot == null)
            {
                return;
            }
            for (int i = 0; i < parts.Count; i++)
            {
                Part part = parts[i];
                // A destroyed source (Unity's null) has its copy hidden but kept in the list.
                if (part.Source == null)
                {
                    part.Copy.gameObject.SetActive(false);
                    continue;
                }
                Place(part.Copy, part.Source);
                // Collider parts have no renderer and only follow the pose.
                if (part.CopyRenderer != null)
                {
                    part.CopyRenderer.enabled = part.SourceRenderer.enabled && part.Source.gameObject.activeInHierarchy;
                }
            }
        }

        private Part AddPart(Transform source)
        {
            GameObject copy = new GameObject(source.name + " (Replica)");
            copy.hideFlags = replicaHideFlags;
            // Parented without keeping world position, then Place sets its local pose.
            copy.transform.SetParent(core, false);
            Part part = new Part { Source = source, Copy = copy.transform };
            Place(part.Copy, source);
            parts.Add(part);
            return part;
        }

        private void Place(Transform copy, Transform source)
        {
            // Position is measured in the root's local space, which divides out the root's scale:
            // a source 2 world units from a root of scale 2 sits 1 unit from core. Scale is the
            // ratio of lossy scales, so a source of lossy scale 1 under that root gets local scale
            // 0.5.
            copy.localPosition = sourceRoot.InverseTransformPoint(source.position);
            copy.localRotation = Quaternion.Inverse(sourceRoot.rotation) * source.rotation;
            Vector3 scale = source.lossyScale;
            Vector3 rootScale = sourceRoot.lossyScale;
            copy.localScale = new Vector3(scale.x / rootScale.x, scale.y / rootScale.y, scale.z / rootScale.z);
        }

        private Mesh Process(Mesh mesh)
        {
            if (meshProcessor == null)
            {
                // Without a processor the source mesh itself is used, not a copy.
                return mesh;
            }
            Mesh processed;
            if (!processedMeshes.TryGetValue(mesh, out processed))
            {
                processed = meshProcessor(mesh);
                processedMeshes[mesh] = processed;
            }
            return processed;
        }

        private bool CopyCollider(Collider source, GameObject copy)
        {
            if (source is BoxCollider)
            {
                BoxCollider from = (BoxCollider)source;
                BoxCollider to = copy.AddComponent<BoxCollider>();
                to.center = from.center;
                to.size = from.size;
            }
            else if (source is SphereCollider)
            {
                SphereCollider from = (SphereCollider)source;
                SphereCollider to = copy.AddComponent<SphereCollider>();
                to.center = from.center;
                to.radius = from.radius;
            }
            else if (source is CapsuleCollider)
            {
                CapsuleCollider from = (CapsuleCollider)source;
                CapsuleCollider to = copy.AddComponent<CapsuleCollider>();
                to.center = from.center;
                to.radius = from.radius;
                to.height = from.height;
                to.direction = from.direction;
            }
            else if (source is MeshCollider)
            {
                MeshCollider from = (MeshCollider)source;
                MeshCollider to = copy.AddComponent<MeshCollider>();
                // The collision mesh goes through the same cache, so it matches a processed render
                // mesh built from the same source.
                to.sharedMesh = from.sharedMesh != null ? Process(from.sharedMesh) : null;
                to.convex = from.convex;
            }
            else
            {
                // Other collider types are not copied and don't count toward adding a Rigidbody.
                return false;
            }
            return true;
        }
    }
}
