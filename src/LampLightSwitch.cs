/*
 * Turns a lamp, found through its unique object data, on when the hinge locks at its lower end and
 * off at its upper end.
 */
using UnityEngine;

using LanlaLin;

public class LampLightSwitch : MonoBehaviour {

	[SerializeField]
	private UniqueObjectData lampData;
	[SerializeField]
	private GrabbableHinge hinge;

    private UniqueObjectRef<LampController> lamp;

    private void Awake()
    {
        // Created in Awake and read through Object at each lock.
        lamp = new UniqueObjectRef<LampController>(lampData);
    }

    private void OnEnable()
    {
        hinge.OnLowerLocked += Hinge_OnLowerLocked;
        hinge.OnUpperLocked += Hinge_OnUpperLocked;
    }

    private void OnDisable()
    {
        hinge.OnLowerLocked -= Hinge_OnLowerLocked;
        hinge.OnUpperLocked -= Hinge_OnUpperLocked;
    }

    private void Hinge_OnLowerLocked(GrabbableHinge hinge, bool isInitial)
    {
        // isInitial is ignored, so an initial lock also sets the lamp's power.
        lamp.Object.SetPowered(true);
    }

    private void Hinge_OnUpperLocked(GrabbableHinge hinge, bool isInitial)
    {
        lamp.Object.SetPowered(false);
    }
}
