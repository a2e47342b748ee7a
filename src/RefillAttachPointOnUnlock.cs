/*
 * Refills an attach point with one item when a slider unlocks at its upper or lower end, as chosen
 * by refillEvent, but only when the point is neither refilling nor occupied. While the slider is
 * grabbed, it can also allow pickup of the attached item only once the slider has moved past a
 * threshold along its axis.
 */
using UnityEngine;
using LanlaLin;

public class RefillAttachPointOnUnlock : MonoBehaviour {

    [SerializeField] private AttachablePoint attachPoint;
    [SerializeField] private GrabbableSlider slider;
    [SerializeField] private RefillEvent refillEvent;
    private enum RefillEvent {
        OnUpperUnlock,
        OnLowerUnlock,
    }

    [SerializeField] private bool setPickupableBasedOnSliderPosition;
    /// <summary>
    /// The slider's local position on its axis must be below this value for the attached item to be
    /// pickable; with -0.05, a position of -0.1 enables pickup and 0 disables it.
    /// </summary>
    [SerializeField] private float enablePickupableIfLessThan = -0.05f;
    private float localSliderPosition;

    /// <summary>
    /// Handlers are added here and removed in OnDestroy, so the slider, its grabbable and the
    /// attach point must be assigned for the object's whole lifetime.
    /// </summary>
    void Start() {
        this.slider.OnUpperUnlocked += Slider_OnUpperUnlocked;
	    this.slider.OnLowerUnlocked += Slider_OnLowerUnlocked;
        this.slider.Grabbable.OnGrabbedUpdate += Grabbable_OnGrabbedUpdate;
        this.attachPoint.OnObjectWasRefilled += AttachPoint_OnObjectWasRefilled;
    }

	void OnDestroy() {
		this.slider.OnUpperUnlocked -= Slider_OnUpperUnlocked;
	    this.slider.OnLowerUnlocked -= Slider_OnLowerUnlocked;
	    this.slider.Grabbable.OnGrabbedUpdate -= Grabbable_OnGrabbedUpdate;
        this.attachPoint.OnObjectWasRefilled -= AttachPoint_OnObjectWasRefilled;
	}

    private void AttachPoint_OnObjectWasRefilled(AttachablePoint point, AttachableItem item) {
    }

    private void Slider_OnUpperUnlocked(GrabbableSlider obj) {
        if (refillEvent == RefillEvent.OnUpperUnlock) {
            if (this.attachPoint.IsRefilling == false && this.attachPoint.IsOccupied == false) {
                this.attachPoint.RefillOneItem();
            }

        }
    }

    private void Slider_OnLowerUnlocked(GrabbableSlider obj) {
        if (refillEvent == RefillEvent.OnLowerUnlock) {
            if (this.attachPoint.IsRefilling == false && this.attachPoint.IsOccupied == false) {
                this.attachPoint.RefillOneItem();
            }

        }
    }

    private void Grabbable_OnGrabbedUpdate(GrabbableItem obj) {
        if (this.setPickupableBasedOnSliderPosition && this.attachPoint.IsOccupied) {

            // Only the coordinate for the slider's axis is read; any axis other than X or Y falls
            // back to Z.
            if (this.slider.Axis == IndirectGrabbableController.AxisTypes.X) {
                this.localSliderPosition = slider.transform.localPosition.x;
            } else if (this.slider.Axis == IndirectGrabbableController.AxisTypes.Y) {
                this.localSliderPosition = slider.transform.localPosition.y;
            } else {
                this.localSliderPosition = slider.transform.localPosition.z;
            }

            this.attachPoint.AttachedItems[0].PickupableItem.enabled = this.localSliderPosition < this.enablePickupableIfLessThan;
        }
    }
}
