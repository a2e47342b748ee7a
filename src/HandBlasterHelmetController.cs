/*
 * Responds to the helmet being attached or detached at an attachment point. Attaching makes sure a
 * combat controller exists, may drop the item in a chosen hand and ask that hand to attach a
 * blaster, and then shows the helmet UI. Detaching asks both player hands to remove their blasters
 * and hides the UI.
 */
using LanlaLin;
using UnityEngine;

public class HandBlasterHelmetController : MonoBehaviour
{
    [SerializeField]
    private AttachableItem attach;

    [SerializeField]
    private GameObject helmetUI;

    [SerializeField]
    private GameObject combatStuff;

    private LanlaLin.InteractionHandController handToTurnToGun;

    private void OnEnable()
    {
        attach.OnAttach += AddGun;
        attach.OnDetach += RemoveGun;
    }

    private void OnDisable()
    {
        attach.OnAttach -= AddGun;
        attach.OnDetach -= RemoveGun;
    }

    private void AddGun(AttachableItem obj, AttachablePoint point)
    {
        // Spawns the combat prefab only when no CombatController singleton exists, so repeated
        // attaches do not duplicate it.
        if (CombatController.Instance == null)
        {
            Instantiate(combatStuff);
        }

        // Drops whatever the hand holds unless it is this helmet itself. Nothing sets the hand since
        // HandWeaponManager turns the hands into weapons, so without one this part is skipped.
        if (handToTurnToGun != null && handToTurnToGun.CurrGrabbedItem != null)
        {
            HandBlasterHelmetController otherHelmetGun = handToTurnToGun.CurrGrabbedItem.GetComponent<HandBlasterHelmetController>();
            if (otherHelmetGun != this)
            {
                handToTurnToGun.TryRelease(true);
            }
        }
        if (handToTurnToGun != null)
        {
            handToTurnToGun.GetComponent<HandBlasterAttacherController>().AttachHandBlaster();
        }

        helmetUI.SetActive(true);
    }

    private void RemoveGun(AttachableItem obj, AttachablePoint point)
    {
        var hands = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands;
        // Indexes hands 0 and 1 directly, so it expects at least two hands, each with a
        // HandBlasterAttacherController.
        hands[0].GetComponent<HandBlasterAttacherController>().RemoveHandBlaster();
        hands[1].GetComponent<HandBlasterAttacherController>().RemoveHandBlaster();

        helmetUI.SetActive(false);
    }
}
