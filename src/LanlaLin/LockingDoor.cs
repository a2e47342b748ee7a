using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    /// <summary>
    /// Hooks together an Animating Door with a locking door, so
    /// that we can "hide" a locking door behind the bb's key door
    /// and then after the key is turned, a lock in the door will 
    /// move into place (to prevent it from being opened). Then the
    /// bb can hack this locked door while doing so, we will
    /// animate a ring lock visually opening, then have the door
    /// unlock and open.
    /// </summary>
    public class LockingDoor : MonoBehaviour {

        // The Door in the scene which will move to open (after being unlocked)
        [SerializeField]
        GrabbableHinge movingDoor;

        // The door that is hidden behind the moving door until
        // he moving door is locked
        [SerializeField]
        GrabbableHinge lockedDoor;

        // Is the door locked (start)
        [SerializeField]
        bool isDoorLocked = false;
        bool lastDoorLockState = false;
        bool hasAppliedLockState = false;

        // Disabled grabbables that are in the lockedDoor structure which will enable when the door is unlocked
        [SerializeField]
        UniqueObjectData grabbableContentsRootUniqueData = null;
        Transform grabbableContentsRoot = null;
        GrabbableItem[] grabbablesToToggleWithLock = null;

        // Grabbables that we should NOT toggle with the lock
        [SerializeField]
        List<WorldItemData> datasOfGrabbablesToIgnore = new List<WorldItemData>();


        /// <summary>
        /// The contents root is looked up once here, so a root spawned after Start is never found.
        /// </summary>
        void Start () 
        {
            if(grabbableContentsRootUniqueData != null)
            {
                grabbableContentsRoot = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(grabbableContentsRootUniqueData).transform;
            }
            SetDoorLocked(isDoorLocked);
        }

        /// <summary>
        /// Toggle the Door System
        /// </summary>
        /// <param name="isLocked">If set to <c>true</c> is locked.</param>
        public void SetDoorLocked(bool isLocked)
        {
            // Assign the toggled objects
            if (grabbableContentsRootUniqueData != null && grabbableContentsRoot != null)
            {
                // The child list is re-read on every call, even a repeated one, so grabbables
                // added under the root since the last call are picked up. The 'true' includes
                // inactive children.
                grabbablesToToggleWithLock = grabbableContentsRoot.GetComponentsInChildren<GrabbableItem>(true);
            }

            // A request for the state already applied stops here, so the door hand-off and the
            // contents toggle run only on a real change.
            if (hasAppliedLockState && lastDoorLockState == isLocked)
            {
                return;
            }

            // Toggle Lock by toggling whats visible and what isnt
            if(isLocked)
            {
                InteractionHandController interactions = movingDoor.Grabbable.CurrInteractableHand;

                // The target door is enabled before the hand re-grabs it, and the old door is
                // disabled only after release. This way the hand never holds a disabled grabbable.
                lockedDoor.Grabbable.enabled = true;

                if (interactions != null && interactions.IsGrabbableCurrInHand)
                {
                    interactions.TryRelease(true, true);
                    interactions.ReGrabGrabbable(lockedDoor.Grabbable);
                }

                // Only one of the two doors stays grabbable at a time. The player is moved from
                // one to the other without letting go in between.
                movingDoor.Grabbable.enabled = false;
            }
            else 
            {
                InteractionHandController interactions = lockedDoor.Grabbable.CurrInteractableHand;

                movingDoor.Grabbable.enabled = true;

                if (interactions != null && interactions.IsGrabbableCurrInHand)
                {
                    interactions.TryRelease(true, true);
                    interactions.ReGrabGrabbable(movingDoor.Grabbable);
                }

                lockedDoor.Grabbable.enabled = false;
            }

            // Turn on or off the other objects
            if(grabbablesToToggleWithLock != null && grabbablesToToggleWithLock.Length > 0)
            {
                for (int listIndex = 0; listIndex < grabbablesToToggleWithLock.Length; ++listIndex)
                {
                    // Destroyed children compare as false through Unity's object check and are
                    // skipped.
                    if (grabbablesToToggleWithLock[listIndex])
                    {
                        if(datasOfGrabbablesToIgnore.Count > 0)
                        {
                            WorldItem worldItemOfObject = grabbablesToToggleWithLock[listIndex].GetComponent<WorldItem>();

                            if(worldItemOfObject && datasOfGrabbablesToIgnore.Contains(worldItemOfObject.Data))
                            {
                                continue;
                            }
                        }

                        // The item is released from the hand before it is disabled, so no hand
                        // keeps holding an inert item.
                        if(grabbablesToToggleWithLock[listIndex].CurrInteractableHand != null)
                        {
                            grabbablesToToggleWithLock[listIndex].CurrInteractableHand.TryRelease(true, true);
                        }

                        // Items are grabbable only while the door is unlocked.
                        grabbablesToToggleWithLock[listIndex].enabled = !isLocked;
                    }
                }
            }

            isDoorLocked = isLocked;
            // Both fields end up equal, which is what Update polls against.
            lastDoorLockState = isDoorLocked;
            hasAppliedLockState = true;
        }

        void Update()
        {
            // Polling lets isDoorLocked be flipped from the Inspector or by another component at
            // runtime. The full toggle then runs on the next frame.
            if(lastDoorLockState != isDoorLocked)
            {
                SetDoorLocked(isDoorLocked);
            }
        }
    }
}
