/*
 * Plays looping water sounds on four audio helpers for the toilet, sink, shower faucet and shower
 * head, and later replaces them with ending clips. The start step turns on looping for all four,
 * starts each loop clip and applies one shared ease-in-out volume curve. The ending step turns
 * looping off and plays the ending clips; the sink and the shower faucet share the faucet loop and
 * faucet ending.
 */
using UnityEngine;

public class WaterSprayingEverywhereController : MonoBehaviour
{
    [SerializeField]
	private LanlaLin.Audio.AudioSourceHelper toiletAudioSourceHelper;
	[SerializeField]
	private LanlaLin.Audio.AudioSourceHelper SinkAudioSourceHelper;
	[SerializeField]
	private LanlaLin.Audio.AudioSourceHelper showerFaucetAudioSourceHelper;
	[SerializeField]
	private LanlaLin.Audio.AudioSourceHelper showerHeadAudioSourceHelper;

	[SerializeField, Header("Loop Settings")]
    private AudioClip faucetLoop;
	[SerializeField]
	private AudioClip faucetEnding;
	[SerializeField]
	private AudioClip showerLoop;
	[SerializeField]
	private AudioClip showerEnding;
	[SerializeField]
	private AudioClip toiletLoop;
	[SerializeField]
	private AudioClip toiletEnding;

	private void StartWaterSprayLoop()
    {
        toiletAudioSourceHelper.Loop = true;
        SinkAudioSourceHelper.Loop = true;
        showerHeadAudioSourceHelper.Loop = true;
        showerFaucetAudioSourceHelper.Loop = true;

        // The curve runs from volume 0 at curve time 0 to volume 1 at 0.5, and all four helpers
        // share this one instance.
        AnimationCurve volumeFadeCurve = AnimationCurve.EaseInOut(0, 0, 0.5f, 1);

		toiletAudioSourceHelper.Play(toiletLoop);
        toiletAudioSourceHelper.ApplyVolumeCurve(volumeFadeCurve);

        SinkAudioSourceHelper.Play(faucetLoop);
        SinkAudioSourceHelper.ApplyVolumeCurve(volumeFadeCurve);

        showerFaucetAudioSourceHelper.Play(faucetLoop);
        showerFaucetAudioSourceHelper.ApplyVolumeCurve(volumeFadeCurve);

        showerHeadAudioSourceHelper.Play(showerLoop);
        showerHeadAudioSourceHelper.ApplyVolumeCurve(volumeFadeCurve);


	}

    private void WaterSprayEndingSequence()
    {

		// Looping is turned off before the ending clips are played on the same helpers.
		toiletAudioSourceHelper.Loop = false;
		SinkAudioSourceHelper.Loop = false;
		showerHeadAudioSourceHelper.Loop = false;
		showerFaucetAudioSourceHelper.Loop = false;

		toiletAudioSourceHelper.Play(toiletEnding);
		SinkAudioSourceHelper.Play(faucetEnding);
		showerFaucetAudioSourceHelper.Play(faucetEnding);
        showerHeadAudioSourceHelper.Play(showerEnding);
	}
}
