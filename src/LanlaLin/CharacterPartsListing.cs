using System;
using UnityEngine;

namespace LanlaLin
{
    // Names the transforms of a character's body parts, for look targets and the like.
    public class CharacterPartsListing : MonoBehaviour
    {
        [Serializable]
        public class Part
        {
            public CharacterPartID id;
            public Transform transform;
        }

        [SerializeField]
        private Part[] parts = new Part[0];

        // Null when the part is not listed or its transform is gone, so callers can use ??.
        public Transform GetPart(CharacterPartID id)
        {
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].id == id && parts[i].transform != null)
                {
                    return parts[i].transform;
                }
            }
            return null;
        }
    }
}
