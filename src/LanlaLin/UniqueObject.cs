/*
 * Links a GameObject to a UniqueObjectData asset by registering it with UniqueObjectManager on
 * Awake and unregistering it on destroy. If the object carries a BasePrefabSpawner, it instead
 * adds a UniqueObject to the spawner's last spawned object, hands over its data, and registers
 * that copy, leaving itself unregistered.
 */
using UnityEngine;

namespace LanlaLin
{
    // Add UniqueObject to any other gameobject that is a visual reference for a UniqueObjectData e.g. HeadMesh
    public class UniqueObject : MonoBehaviour
    {
        public UniqueObjectData UniqueObjectData
        {
            get { return uniqueObjectData; }
        }

        [SerializeField]
        private UniqueObjectData uniqueObjectData;

        /// <summary>
        /// These flags make Register and Unregister idempotent and stop a passed-on instance from
        /// unregistering.
        /// </summary>
        private bool selfIsRegistered = false;
        private bool selfWasPassedToChild = false;

        void Awake()
        {
            //try to register with the prefab generator if it still exists.
            if (!selfIsRegistered && !selfWasPassedToChild)
            {
                BasePrefabSpawner myGen = GetComponent<BasePrefabSpawner>();
                if (myGen != null)
                {
                    // On an active object, AddComponent runs the new component's Awake at once
                    // while its data is still unset, so that Awake registers nothing; the explicit
                    // Register after TransferSettings does the registration.
                    UniqueObject newUnqObj = myGen.LastSpawnedPrefabGO.AddComponent<UniqueObject>();
                    newUnqObj.TransferSettings(UniqueObjectData);
                    selfWasPassedToChild = true;
                    newUnqObj.Register();
                }
                //if it doesn't exist, then lets register regular objects.
                else if (UniqueObjectData != null)
                {
                    Register();
                }
            }
        }
        void OnDestroy()
        {
            Unregister();
        }
        void Unregister()
        {
            // An instance that passed its data on never registered itself, so there is nothing for
            // it to remove.
            if (!Application.isPlaying || selfWasPassedToChild) 
            {
                selfIsRegistered = false;
                return;
            }

            if (selfIsRegistered)
            {
                if (UniqueObjectManager._instanceNoCreate != null)
                {
                    UniqueObjectManager._instanceNoCreate.UnregisterObject(this);
                }
                selfIsRegistered = false;
            }
        }

        public void Register()
        {
            if (!selfIsRegistered && uniqueObjectData != null)
            {
                UniqueObjectManager.Instance.RegisterObject(this);
                selfIsRegistered = true;
            }
        }

        /// <summary>
        /// Unregisters under the old data before the swap, then registers again under the new data.
        /// </summary>
        public void ManualChangeUniqueObjectData(UniqueObjectData data)
        {
            Unregister();
            uniqueObjectData = data;
            Register();
        }

        /// <summary>
        /// Only sets the data; the caller has to call Register afterwards.
        /// </summary>
        public void TransferSettings(UniqueObjectData data)
        {
            uniqueObjectData = data;
        }
    }
}
