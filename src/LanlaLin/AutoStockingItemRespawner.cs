/*
 * Keeps a row of depth items spawned behind the spawner, with only the front item enabled for
 * grabbing. Grabbing the front item starts a coroutine that waits for the restock condition:
 * release and detach, or moving two spacings away. It then drops that item from the list, spawns a
 * new one at the back, slides the rest forward one spacing, and enables the new front item. The
 * spawner transform stays one spacing behind the last item, which is where each new item appears.
 * moveGroupRoutine lets only one move run at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    /// <summary>
    /// I needed a thing that quickly respawns and lines up the next item when empty, stocking style.
    /// And can use that on a vending machine
    /// 
    /// Set Animator For Juice (And/Or Param On Your Mesh Renderer Shader :))
    /// </summary>
    public class AutoStockingItemRespawner : MonoBehaviour
    {
        /// <summary>
        /// State names played on the optional animator before and after the slide.
        /// </summary>
        private const string ANIM_BEFORE_RESTOCK = "Before";
        private const string ANIM_AFTER_RESTOCK = "After";

        [Header("Config")]
        [Tooltip("If False Restocking Is Done By Distance")]
        [SerializeField]
        private bool restockOnObjectRelease;

        [Header("References")]
        [SerializeField] private BasePrefabSpawner spawner;

        [Header("Optional")]
        [SerializeField] private Animator _animator;
        [SerializeField] private AnimationClip _beforeTweenAnimClip; //this is the tween time the shader needs to travel and reset its progress to 0
        [SerializeField] private AnimationClip _afterTweenAnimClip;
        [SerializeField] private int depth = 3;
        [SerializeField] private float distanceBetweenItems = 0.5f;
        [SerializeField] private float tweenDuration = 0.5f;

        /// <summary>
        /// Non-null while a move is running, and cleared only at its end.
        /// </summary>
        private Coroutine moveGroupRoutine;

        /// <summary>
        /// Index 0 is the front item, nearest the spawner's starting position. Spawn order runs
        /// toward the back.
        /// </summary>
        private List<PickupableItem> pickupableItems = new List<PickupableItem>();

        #region Initalization

        private void Start()
        {
            InitializeGroup();
        }

        private void InitializeGroup()
        {
            // The spawner steps back along its forward axis, with item i spawning i spacings back.
            // Depth 3 and spacing 0.5 give offsets 0, 0.5 and 1.0.
            Vector3 startPos = spawner.transform.position;

            for (int i = 0; i < depth; i++)
            {
                spawner.transform.position = startPos - spawner.transform.forward * distanceBetweenItems * i;
                AddItem();
            }

            // Parks the spawner at depth spacings back (1.5 in the example), the empty slot behind
            // the row, where AddItem later spawns.
            spawner.transform.position = startPos - spawner.transform.forward * distanceBetweenItems * depth;
            SetFirstItemGrabbable();
        }

        private void AddItem()
        {
            PickupableItem pickupableItem = spawner.SpawnPrefab().GetComponent<PickupableItem>();
            // Queued items start disabled and kinematic. Only the front item's component is
            // re-enabled, and its Rigidbody is not changed here.
            pickupableItem.enabled = false;
            pickupableItem.Rigidbody.isKinematic = true;
            pickupableItems.Add(pickupableItem);
        }

        private void SetFirstItemGrabbable()
        {
            pickupableItems[0].enabled = true; //the next item is the head of the list
            pickupableItems[0].OnGrabbed += VendingMachineItemRespawner_OnGrabbed;
        }
        #endregion

        #region MoveGroup

        private void VendingMachineItemRespawner_OnGrabbed(GrabbableItem obj)
        {
            if (moveGroupRoutine == null)
            {
                moveGroupRoutine = StartCoroutine(MoveGroupForwardAsync());
            }
            else
            {
                Debug.LogWarning("Tried to move group forward again too soon", gameObject);
            }
        }

        private IEnumerator MoveGroupForwardAsync()
        {
            PickupableItem firstItem = pickupableItems[0];
            // The held item is unsubscribed first. The list changes only after the wait, and
            // clearing moveGroupRoutine last is what permits the next move.
            firstItem.OnGrabbed -= VendingMachineItemRespawner_OnGrabbed;

            yield return WaitForRespawnConditions(firstItem);

            pickupableItems.RemoveAt(0);

            // After the removal and the add, the list holds depth items again, and the new one
            // slides forward with the rest.
            AddItem();

            yield return LerpRemainingGroup();

            SetFirstItemGrabbable();
            moveGroupRoutine = null;
        }

        private IEnumerator WaitForRespawnConditions(PickupableItem itemInHand)
        {
            if (restockOnObjectRelease)
            {
                var attachableItem = itemInHand.GetComponent<AttachableItem>();

                // && binds tighter than ||. So this waits while the item exists and is held, or
                // while its AttachableItem is attached somewhere.
                while (itemInHand && itemInHand.IsCurrInHand || (attachableItem && attachableItem.CurrentlyAttachedTo))
                    yield return null;
            }
            else
            {
                Vector3 startPosition = itemInHand.transform.position;

                // Waits until the item is two spacings from where it was grabbed (1.0 with the
                // default 0.5) or has been destroyed.
                while (itemInHand && Vector3.Distance(startPosition, itemInHand.transform.position) < distanceBetweenItems * 2)
                    yield return null;
            }
        }

        private IEnumerator LerpRemainingGroup()
        {
            if (_animator)
            {
                _animator.Play(ANIM_BEFORE_RESTOCK);
                // With an animator set, this reads _beforeTweenAnimClip's length and waits that
                // long.
                yield return new WaitForSeconds(_beforeTweenAnimClip.length);
            }

            float startTime = Time.time;
            float lerp = 0;

            // Start positions are captured once, so every frame lerps between fixed points instead
            // of compounding.
            Vector3[] startPosition = new Vector3[pickupableItems.Count];
            for (int i = 0; i < startPosition.Length; i++) startPosition[i] = pickupableItems[i].transform.position;

            while (lerp < 1)
            {
                // Vector3.Lerp clamps t, so the frame where lerp reaches or passes 1 places each
                // item exactly one spacing forward.
                lerp = (Time.time - startTime) / tweenDuration;
                for (int i = 0; i < pickupableItems.Count; i++)
                {
                    // Each item moves along its own forward axis, not the spawner's.
                    pickupableItems[i].transform.position = Vector3.Lerp(
                                                  startPosition[i],
                                                  startPosition[i] + pickupableItems[i].transform.forward * distanceBetweenItems,
                                                  lerp);
                }

                yield return null;
            }

            if (_animator)
            {
                _animator.Play(ANIM_AFTER_RESTOCK);
            }
        }

        #endregion

        /// <summary>
        /// Edit-mode preview of the slots that InitializeGroup fills, one sphere per depth step.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (!Application.isPlaying)
            {
                Gizmos.color = Color.green;
                for (int i = 0; i < depth; i++)
                {
                    Gizmos.DrawWireSphere(spawner.transform.position - spawner.transform.forward * (distanceBetweenItems * i), distanceBetweenItems * 0.5f);
                }
            }
        }
    }
}
