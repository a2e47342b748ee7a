/*
 * While the item is held, plays a looping sound and a haptic pulse, and can also play particles
 * while a body part is inside a detection zone. OnEnable finds the pickupable and hooks the grab,
 * release and zone events, and OnDisable unhooks the same set. The grab handler stores the haptics
 * controller and the handle that the release handler needs to remove the pulse.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

[RequireComponent(typeof(AudioSourceHelper))]
public class ElectricRazorController : MonoBehaviour
{
	[SerializeField]
	private PickupableItem pickupable;
	public PickupableItem Pickupable { get { return pickupable; } set { pickupable = value; } }

	[SerializeField]
	private AudioSourceHelper audioSourceHelper;
	public AudioSourceHelper AudioHelper { get { return audioSourceHelper; } set { audioSourceHelper = value; } }

	private HapticsController currentHapticsController = null;
	private HapticInfoObject hapticInfoObject = null;

	[Header("Not Required")]
	[Tooltip("This is because the oddly specific RazorController is also used on the toothbrush")]
	[SerializeField]
	private BodyPartDetectionZone bodypartDetectionZone;
	[SerializeField]
	private ParticleSystem razorPFX;

	public void OnEnable()
	{
		// The pickupable is looked up in this order: the inspector reference, then this object,
		// then its children.
		if (pickupable == null)
		{
			pickupable = GetComponent<PickupableItem>();
		}
		if (pickupable == null)
		{
			pickupable = GetComponentInChildren<PickupableItem>();
		}
		pickupable.OnGrabbed += OnGrabbed;
		pickupable.OnReleased += OnReleased;
		// Zone events are hooked only when both the zone and the particles are assigned. OnDisable
		// uses the same check, so hooks and unhooks stay balanced.
		if (bodypartDetectionZone && razorPFX)
		{
			bodypartDetectionZone.OnAnyPartEntered += Zone_OnAnyPartEntered;
			bodypartDetectionZone.OnAnyPartExited += Zone_OnAnyPartExited;
		}
	}

	private void OnDisable()
	{
		pickupable.OnGrabbed -= OnGrabbed;
		pickupable.OnReleased -= OnReleased;
		if (bodypartDetectionZone && razorPFX)
		{
			bodypartDetectionZone.OnAnyPartEntered -= Zone_OnAnyPartEntered;
			bodypartDetectionZone.OnAnyPartExited -= Zone_OnAnyPartExited;
		}
	}

	private void OnGrabbed(GrabbableItem obj)
	{
		audioSourceHelper.Loop = true;
		audioSourceHelper.Play();
		currentHapticsController = obj.CurrInteractableHand.HandController.GetComponent<HapticsController>();
		// The handle is kept so OnReleased can remove this exact haptic from the same controller.
		hapticInfoObject = currentHapticsController.BeginBasicHapticNoLength(200f);
	}

	private void OnReleased(GrabbableItem obj)
	{
		audioSourceHelper.Stop();
		currentHapticsController.RemoveHaptic(hapticInfoObject);
		if (razorPFX)
		{
			razorPFX.Stop();
		}
	}

	private void Zone_OnAnyPartEntered(BodyPartDetectionZone zone)
	{
		// Particles start only if the razor is held at the moment a part enters.
		if (razorPFX && pickupable.IsCurrInHand)
			razorPFX.Play();
	}

	private void Zone_OnAnyPartExited(BodyPartDetectionZone zone)
	{
		// Particles stop only when no hand or head is still detected. If one part leaves while
		// another is still inside, they keep running.
		if (razorPFX && bodypartDetectionZone.DetectedHandControllers.Count == 0 && bodypartDetectionZone.DetectedHeadControllers.Count == 0)
		{
			razorPFX.Stop();
		}
	}
}
