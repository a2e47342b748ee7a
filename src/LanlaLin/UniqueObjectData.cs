using UnityEngine;

namespace LanlaLin
{
    // The key asset of one unique scene object; UniqueObjectManager maps it to the live UniqueObject.
    [CreateAssetMenu(menuName = "LanlaLin/UniqueObjectData")]
    public class UniqueObjectData : ScriptableObject
    {
        [SerializeField]
        private string uniqueName;

        public string UniqueName { get { return string.IsNullOrEmpty(uniqueName) ? name : uniqueName; } }
    }
}
