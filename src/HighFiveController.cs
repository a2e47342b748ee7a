/*
 * Plays a one-time high-five response when a hand enters the detection zone while the flag is set:
 * audio, a haptic pulse, opening the wrist and a world event. The flag is then cleared, so another
 * high-five needs CanHighFive set again.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class HighFiveController : MonoBehaviour {

	[SerializeField]
    private BodyPartDetectionZone handTrigger;
    [SerializeField]
    private AudioSourceHelper highFiveAudioSource = null;
    [SerializeField]
    private bool canHighFive;
    private HapticInfoObject hapticObject;

    public bool CanHighFive
    {
        get { return canHighFive; }
        set { canHighFive = value; }
    }

    private void OnEnable()
    {
        handTrigger.OnHandEntered += HighFived;
        // Recreated on each enable, replacing the previous haptic object.
        this.hapticObject = new HapticInfoObject(8000, 0.25f);
    }

    private void OnDisable()
    {
        handTrigger.OnHandEntered -= HighFived;
    }

    private void HighFived(BodyPartDetectionZone zone, HandController handController)
    {
        if (!canHighFive) return;

        highFiveAudioSource.Play();

        HapticsController hapticsController = handController.GetComponent<HapticsController>();
        if(hapticsController != null)
        {
            hapticsController.AddNewHaptic(this.hapticObject);
            // Restart follows AddNewHaptic so the shared haptic object replays from the start on
            // each high-five.
            this.hapticObject.Restart();
        }

        var wristOpener = handController.GetComponent<WristOpener>();
        if(wristOpener != null)
        {
            wristOpener.OpenWrist();
        }

        WorldEventsManager.Instance.EventOccurredNoItem("HIGH_FIVED");
        // Cleared last, so a second hand entering is ignored until CanHighFive is set true again.
        canHighFive = false;
    }
}
