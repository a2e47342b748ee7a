/*
 * Base component that holds a serialized PickupableItem reference for subclasses and has an
 * overridable Awake.
 */
using UnityEngine;

namespace LanlaLin {
  public class CustomItem : MonoBehaviour {

    [SerializeField]
    protected PickupableItem pickupableItem;

    public PickupableItem PickupableItem { get { return pickupableItem; } }

    public virtual void Awake() {
      
    }

    
  }
}
