/*
 * On Start, sets the progression manager to the stage assigned in the Inspector.
 */
using UnityEngine;

public class SaveTester : MonoBehaviour {
    [SerializeField]
    private LanlaLin.ProgressionStageData stage;

    private void Start()
    {
        LanlaLin.ProgressionManager.Instance.SetStage(stage);
    }
}
