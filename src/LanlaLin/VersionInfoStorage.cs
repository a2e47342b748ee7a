using UnityEngine;

namespace LanlaLin
{
    // The build's version info, kept as an asset at Resources/VersionInfoStorage.
    public class VersionInfoStorage : ScriptableObject
    {
        [SerializeField]
        private string buildNumber = "0";

        // Null when the build ships no version info.
        public static VersionInfoStorage LoadVersionInfoStorageFromResources()
        {
            return Resources.Load<VersionInfoStorage>("VersionInfoStorage");
        }

        public string GetBuildNumber()
        {
            return buildNumber;
        }
    }
}
