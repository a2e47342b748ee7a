/*
 * Asset holding one machine configuration: the module layout, the battery's item data, and
 * difficulty tuning. The tuning covers timer and action-spacing ranges with shaping curves, the
 * missed-module limit, the active-module cap, the time to reach full difficulty and the actions
 * needed for full charge.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Tools/MicroverseMachineRuleset")]
public class MicroverseMachineRuleset : ScriptableObject
{
    [Header("Layout")]
    public MicroverseMachineModuleController[] modules;

    [Header("WorldItemData")]
    public LanlaLin.WorldItemData batteryItemData;

    [Header("Rules")]
    public AnimationCurve moduleTimerLengthCurve;
    public AnimationCurve timeBetweenActionsCurve;
    public float minModuleTimerLength = 0.4f;
    public float maxModuleTimerLength = 5.0f;
    public float maxTimeBetweenActions = 5.0f;
    public float minTimeBetweenActions = 1.0f;
    public int numMissedModulesToFail = 3;
    public int maxModulesActive = 3;
    public float timeToMaxDifficulty = 30.0f;
    public int numActionsToFullCharge = 45;
}
