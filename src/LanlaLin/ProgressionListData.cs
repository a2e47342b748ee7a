/*
 * Asset types for progression: one holds an editable, ordered list of stage assets, and the other
 * has no fields, so each such asset stands for a stage by itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    [CreateAssetMenu]
    public class ProgressionListData : ScriptableObject
    {
        public List<ProgressionStageData> ProgressionStages
        {
            get
            {
                return progressionStages;
            }
        }

        [SerializeField]
        private List<ProgressionStageData> progressionStages = new List<ProgressionStageData>();
    }

    [CreateAssetMenu]
    public class ProgressionStageData : ScriptableObject
    {

    }

}
