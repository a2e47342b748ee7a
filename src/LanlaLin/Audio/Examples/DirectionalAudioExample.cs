/*
 * On Start, reparents the demo source under the first hand's tracked transform, keeping its local
 * pose, so the sound follows that hand.
 */
using System.Collections.Generic;
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin.Audio.Examples
{
    public class DirectionalAudioExample : MonoBehaviour
    {

        public AudioSourceHelper demoAudioSource;

        void Start()
        {
            List<HandController> hands = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands;
            demoAudioSource.transform.SetParent(hands[0].TrackedTransform, false);
        }
    }
}
