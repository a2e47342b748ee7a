/*
 * When the scene starts, finds the voice module through prisonPhoneRef and hands it to the shaker.
 */
using LanlaLin;
using LanlaLin.Brain;

using UnityEngine;

public class TroyPrisonVisitationSetup : MonoBehaviour {
    [SerializeField]
    private ShakeBasedOnVoiceModule shaker;

    [SerializeField]
    private UniqueObjectData prisonPhoneRef;

    private void Start() {
        BrainControlledModule_Voice voice = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<BrainControlledModule_Voice>(prisonPhoneRef);

        shaker.SetVoiceModule(voice);
    }
}
