/*
 * When the linked edible is fully eaten by the player's mouth, every player hand drops what it
 * holds, plays the grow animation and plays a grow sound at that hand. The handler is subscribed
 * only while this component is enabled.
 */
using LanlaLin;
using UnityEngine;

//this Script is used to detect if the player has eaten the glob, and then make the hands gronw

public class GrowHandsWhenEaten : MonoBehaviour
{
    [SerializeField]
    private EdibleItem edible;
    [SerializeField]
    private WorldItemData playerData;
    [SerializeField]
    private AudioClip handGrowClip;

    [SerializeField]
    private LanlaLin.Audio.AudioSourceHelper AudioPreset;


    private void OnEnable()
    {
        edible.OnFullyConsumed += OnEaten;
    }

    private void OnDisable()
    {
        edible.OnFullyConsumed -= OnEaten;
    }

    private void OnEaten(EdibleItem edibleItem, MouthController mouth)
    {
        // Only a mouth whose head's item data matches playerData counts; anything else eating it
        // has no effect.
        if (mouth.HeadController.WorldItem.Data == playerData)
        {
            var hands = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands;

            for (int i = 0; i < hands.Count; i++)
            {
                var handController = hands[i].InteractionHandController;
                if (handController == null)
                    continue;
                if (handController != null && handController.CurrGrabbedItem != null)
                {
                   // Held items are dropped before the grow animation starts.
                   handController.TryRelease(true);
                }
                // Searches inactive children too, so the animator is found even on a hidden hand
                // model.
                var anim = handController.GetComponentInChildren<Animator>(true);
                // Played on animator layer 1.
                anim.Play("MortyHand_Grow", 1);

                LanlaLin.Audio.AudioManager.Instance.Play(handGrowClip, AudioPreset, handController.transform, 0.7f);
            }
        }
    }


}
