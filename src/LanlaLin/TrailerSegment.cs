/*
 * Holds one trailer segment's settings: the scene to load (a fixed default when left empty), the
 * progression stage to apply, and a display name.
 */
using UnityEngine;

namespace LanlaLin
{
    public class TrailerSegment : MonoBehaviour
    {
        public string SceneName
        {
            get
            {
                return string.IsNullOrEmpty(sceneName) ? "RicksGarage" : sceneName;
            }
        }
        public string SegmentName
        {
            get
            {
                // Returns the text after the first underscore, e.g. "03_Intro" gives "Intro".
                // IndexOf returns -1 when there is none, so the whole name is used.
                return name.Substring(name.IndexOf('_') + 1);
            }
        }
        [SerializeField]
        private string sceneName;
        public ProgressionStageData progressionStageData;

        private void Awake()
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                sceneName = "RicksGarage";
            }
        }
    }
}
