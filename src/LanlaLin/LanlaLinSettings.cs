/*
 * Keeps two outline container prefabs, one plain and one skinned, in an asset that code reaches
 * through the lazily loaded static Instance.
 */
using UnityEngine;

namespace LanlaLin
{
    // Project-wide framework settings, loaded once from Resources/LanlaLinSettings.
    [CreateAssetMenu(menuName = "LanlaLin/LanlaLinSettings")]
    public class LanlaLinSettings : ScriptableObject
    {
        [SerializeField]
        private ModelOutlineContainer modelOutlinePrefab;
        [SerializeField]
        private ModelOutlineContainer modelOutlineSkinnedPrefab;

        private static LanlaLinSettings instance;

        public static LanlaLinSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    // The asset has to be named LanlaLinSettings and sit directly in a Resources
                    // folder.
                    instance = Resources.Load<LanlaLinSettings>("LanlaLinSettings");
                    // On failure the instance stays null, so each later access tries the load
                    // again, logs again and returns null.
                    if (instance == null)
                    {
                        Debug.LogError("Couldn't load LanlaLinSettings from Resources");
                    }
                }
                return instance;
            }
        }

        public ModelOutlineContainer ModelOutlinePrefab { get { return modelOutlinePrefab; } }

        public ModelOutlineContainer ModelOutlineSkinnedPrefab { get { return modelOutlineSkinnedPrefab; } }
    }
}
