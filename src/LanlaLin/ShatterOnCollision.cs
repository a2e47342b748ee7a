using System;
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // Breaks an item on a hard impact, or when asked: spawns the break prefab in its place, plays a break
    // sound, lets a cap go free and destroys the item.
    public class ShatterOnCollision : MonoBehaviour
    {
        public event Action<ShatterOnCollision> OnShatter;

        public GameObject breakPrefab;
        public AudioClip[] breakSoundEffect;

        // Set by the container's ItemContainmentVolume; its contents knocking about inside don't count.
        [HideInInspector]
        public ItemContainmentVolume containmentVolume;

        [SerializeField]
        private float breakSpeed = 3f;

        [SerializeField]
        private PickupableItem pickupable;

        private bool isBroken;

        // The item that breaks; defaults to the pickup this sits on or under.
        public PickupableItem Pickupable { get { return pickupable; } set { pickupable = value; } }

        // A cap that may sit outside the item's hierarchy; whatever is attached to it is let go first.
        public AttachablePoint CapAttachPoint { get; set; }

        private void Awake()
        {
            if (pickupable == null)
            {
                pickupable = GetComponentInParent<PickupableItem>();
            }
        }

        public void SetBreakPrefab(GameObject prefab)
        {
            breakPrefab = prefab;
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!enabled || collision.relativeVelocity.magnitude < breakSpeed)
            {
                return;
            }
            if (containmentVolume != null && containmentVolume.AreContainedItemsInCollision(collision))
            {
                return;
            }
            Break(true);
        }

        // fromImpact: the pieces carry on with the item's velocity.
        public void Break(bool fromImpact)
        {
            if (isBroken)
            {
                return;
            }
            isBroken = true;

            GameObject item = Pickupable != null ? Pickupable.gameObject : gameObject;
            if (OnShatter != null)
            {
                OnShatter(this);
            }

            if (CapAttachPoint != null)
            {
                for (int i = CapAttachPoint.AttachedItems.Count - 1; i >= 0; i--)
                {
                    if (CapAttachPoint.AttachedItems[i] != null)
                    {
                        CapAttachPoint.AttachedItems[i].Detach();
                    }
                }
            }

            if (breakPrefab != null)
            {
                GameObject pieces = Instantiate(breakPrefab, item.transform.position, item.transform.rotation);
                pieces.transform.localScale = item.transform.lossyScale;
                Rigidbody itemBody = item.GetComponent<Rigidbody>();
                if (fromImpact && itemBody != null)
                {
                    Rigidbody[] pieceBodies = pieces.GetComponentsInChildren<Rigidbody>();
                    for (int i = 0; i < pieceBodies.Length; i++)
                    {
                        pieceBodies[i].velocity = itemBody.velocity;
                    }
                }
            }

            if (breakSoundEffect != null && breakSoundEffect.Length > 0)
            {
                AudioManager.Instance.Play(breakSoundEffect[UnityEngine.Random.Range(0, breakSoundEffect.Length)], item.transform.position);
            }

            Destroy(item);
        }
    }
}
