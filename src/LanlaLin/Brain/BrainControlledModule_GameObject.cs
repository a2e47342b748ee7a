/*
 * Carries out scene-object commands for brain effects. Each public method resolves its targets
 * through UniqueObjectManager, then activates, destroys, reparents or spawns objects, and finally
 * calls Complete with the requesting effect. All work is synchronous, so completion is reported
 * within the same call, including for spawns that failed and only logged. Reparenting goes through
 * SetParentInternal, which can reset the local transform afterwards. Spawns use a looked-up
 * location when one resolves and this module's own pose otherwise.
 */
using UnityEngine;
using LanlaLin.Brain;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_GameObject : BrainControlledModule 
    {
        /// <summary>
        /// Deactivating this object does not end the method, so Complete below still runs after
        /// SetActive(false).
        /// </summary>
        public void SetActiveSelf(BrainEffectInstance requestingEffect, bool state)
        {
            this.gameObject.SetActive(state);
            this.Complete(requestingEffect);
        }

        public void SetActiveObject(BrainEffectInstance requestingEffect, UniqueObjectData objectToSet, bool state)
        {
            // The lookup result is dereferenced without a check, so an object that does not
            // resolve throws here and Complete is not reached.
            var uniqueObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(objectToSet);
            uniqueObject.gameObject.SetActive(state);
            this.Complete(requestingEffect);
        }

        public void DestroyObject(BrainEffectInstance requestingEffect, UniqueObjectData objectToDestroy)
        {
            var uniqueObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(objectToDestroy);
            // GameObject.Destroy defers removal to the end of the current frame, so the object
            // still exists when Complete runs.
            GameObject.Destroy(uniqueObject.gameObject);
            this.Complete(requestingEffect);
        }

        public void ParentSelf(BrainEffectInstance requestingEffect, UniqueObjectData newParent, bool zeroOutTransformAfterParenting)
        {
            // A null parent means move under this object's transient scene root rather than
            // detach. A parent that is given but does not resolve leaves the hierarchy unchanged
            // and still completes.
            if(newParent != null)
            {
                var uniqueObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(newParent);
                if (uniqueObject != null)
                {
                    SetParentInternal(this.transform, uniqueObject.transform, zeroOutTransformAfterParenting);
                }
            }
            else
            {
                SetParentInternal(this.transform, this.GetTransientSceneRoot(), zeroOutTransformAfterParenting);
            }
            this.Complete(requestingEffect);
        }

        public void ParentObject(BrainEffectInstance requestingEffect, UniqueObjectData transformToSet, UniqueObjectData newParent, bool zeroOutTransformAfterParenting)
        {
            var uniqueSelf = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(transformToSet);
            if (newParent != null)
            {
                var uniqueObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(newParent);

                if (uniqueObject != null)
                {
                    SetParentInternal(uniqueSelf.transform, uniqueObject.transform, zeroOutTransformAfterParenting);
                }
            }
            else
            {
                // The transient scene root comes from the object being moved, not from this
                // module.
                SetParentInternal(uniqueSelf.transform, uniqueSelf.GetTransientSceneRoot(), zeroOutTransformAfterParenting);
            }
            this.Complete(requestingEffect);
        }

        public void UnparentSelf(BrainEffectInstance requestingEffect)
        {
            // SetParent(null) moves the object to the scene's top level and by default keeps its
            // world pose; no reset is applied.
            SetParentInternal(this.transform, null, false);
            this.Complete(requestingEffect);
        }

        public void UnparentObject(BrainEffectInstance requestingEffect, UniqueObjectData transformToUnparent)
        {
            var uniqueObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(transformToUnparent);
            SetParentInternal(uniqueObject.transform, null, false);
            this.Complete(requestingEffect);
        }

        void SetParentInternal(Transform setting, Transform parent, bool zeroOutTransformAfterParenting)
        {
            // SetParent keeps the world position, rotation and scale by default. The optional
            // reset then snaps the child onto the parent's origin with identity rotation and unit
            // scale.
            setting.SetParent(parent);
            if(zeroOutTransformAfterParenting)
            {
                setting.transform.localPosition = Vector3.zero;
                setting.transform.localRotation = Quaternion.identity;
                setting.transform.localScale = Vector3.one;
            }
        }

        public void SpawnPrefabAtLocation(BrainEffectInstance requestingEffect, GameObject prefab, UniqueObjectData location)
        {
            // This module's own pose is the fallback; when the location does not resolve, the
            // prefab spawns exactly where this object stands.
            Vector3 position = this.transform.position;
            Quaternion rotation = this.transform.rotation;
            var locationObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(location);
            if(locationObject != null)
            {
                position = locationObject.transform.position;
                rotation = locationObject.transform.rotation;
            }

            // Instantiate with no parent creates the copy at the scene's top level, and its world
            // pose is assigned afterwards.
            GameObject go = GameObject.Instantiate(prefab);
            go.transform.position = position;
            go.transform.rotation = rotation;
            this.Complete(requestingEffect);
        }

        public void SpawnPrefabAtLocationAndParent(BrainEffectInstance requestingEffect, GameObject prefab, UniqueObjectData location, UniqueObjectData parent)
        {
            Vector3 position = this.transform.position;
            Quaternion rotation = this.transform.rotation;
            var locationObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(location);
            if (locationObject != null)
            {
                position = locationObject.transform.position;
                rotation = locationObject.transform.rotation;
            }

            GameObject go = GameObject.Instantiate(prefab);
            go.transform.position = position;
            go.transform.rotation = rotation;

            // Parenting happens after the world pose is set, and assigning transform.parent keeps
            // world pose, so the spawned object stays at the location. The bool test on
            // parentObject also treats destroyed objects as missing.
            var parentObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(parent);
            if (parentObject)
            {
                go.transform.parent = parentObject.transform;
            }
            else
            {
                Debug.LogError("Couldn't Find Parent Object " + prefab.name + " was suppose to be childed to");
            }

            this.Complete(requestingEffect);
        }

        public void SpawnPrefabAndAttach(BrainEffectInstance requestingEffect, GameObject prefab, UniqueObjectData attachPointData)
        {
            var localObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(attachPointData);
            AttachablePoint point = localObject.GetComponent<AttachablePoint>();
            // Spawning requires an AttachablePoint on the resolved object and an AttachableItem on
            // the prefab. An occupied point skips spawning without a log, a missing component only
            // logs, and every branch still completes.
            if(point && prefab.GetComponent<AttachableItem>())
            {
                if (!point.IsOccupied)
                {
                    // The copy spawns at this module's pose under its transient scene root and is
                    // then handed to AttachTo with the point.
                    GameObject go = (GameObject)GameObject.Instantiate(prefab, this.transform.position,
                        this.transform.rotation, this.transform.GetTransientSceneRoot());
                    AttachableItem item = go.GetComponent<AttachableItem>();
                    item.AttachTo(point);
                }
            }
            else
            {
                Debug.LogError("attachPointData didn't have a AttachablePoint on it OR prefab isn't a attachableItem");
            }
            this.Complete(requestingEffect);
        }
    }

}
