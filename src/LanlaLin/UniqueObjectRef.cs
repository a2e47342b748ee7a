using UnityEngine;

namespace LanlaLin
{
    // A typed reference to a unique object's component, looked up through UniqueObjectManager when first
    // needed and again whenever the found one is gone.
    public class UniqueObjectRef<T> where T : Component
    {
        private readonly UniqueObjectData data;
        private T cached;

        public UniqueObjectRef(UniqueObjectData data)
        {
            this.data = data;
        }

        public T Object
        {
            get
            {
                if (cached == null)
                {
                    cached = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<T>(data);
                }
                return cached;
            }
        }

        public bool IsValid { get { return Object != null; } }
    }
}
