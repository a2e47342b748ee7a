/*
 * Brain module that switches grabbing on a set of items, the enabled state of extra scripts, and
 * the lock of a LockingDoor on this GameObject. Every call completes its effect, and null or empty
 * arrays and a missing door are skipped.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_Grabbable : BrainControlledModule
{
    [SerializeField]
    private GrabbableItem[] grabbableItems;
    [SerializeField]
    private MonoBehaviour[] additionalScripts;
    private LockingDoor door;

    public void SetGrabbable(BrainEffectInstance requestingEffect, bool isEnabled)
    {
        if(grabbableItems != null && grabbableItems.Length > 0)
        {
            for (int i = 0; i < grabbableItems.Length; i++)
            {
                grabbableItems[i].enabled = isEnabled;
            }
        }
        Complete(requestingEffect);
    }

    public void SetDoorLocked(BrainEffectInstance requestingEffect, bool isDoorLocked)
    {
        // The door is looked up on first use and cached; with no door present the lookup repeats
        // on each call.
        if(door == null)
        {
            door = GetComponent<LockingDoor>();
        }
        if (door!= null)
        {
            door.SetDoorLocked(isDoorLocked);
        }
        Complete(requestingEffect);
    }

    public void SetStateOfAdditionalScripts(BrainEffectInstance requestingEffect, bool isEnabled)
    {
        // Any MonoBehaviour can be listed here, so this toggles arbitrary components.
        if(additionalScripts != null && additionalScripts.Length > 0)
        {
            for(int i = 0; i < additionalScripts.Length; i ++)
            {
                additionalScripts[i].enabled = isEnabled;
            }
        }
        Complete(requestingEffect);
    }
}
