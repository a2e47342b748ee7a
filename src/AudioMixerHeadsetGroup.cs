using UnityEngine;
using UnityEngine.Audio;
using LanlaLin.Audio;

public class AudioMixerHeadsetGroup : MonoBehaviour {
	/// <summary>
	/// Static, so it is shared by all instances and is not reset when a scene reloads.
	/// </summary>
	public static bool isFilterTurnedOn = false;

	/// <summary>
	/// The names must match parameters exposed on the spatializer mixer. Together these pass only
	/// about 1500–3600 Hz.
	/// </summary>
	public static void FilterHeadsetSound(){
		// Grab the mixer.
		AudioMixer mixer = AudioManager.Instance.MixerSettings.SpatializerMixer;
		// Both Lowpass and Highpass will change the affect on the Headset to an "AM radio" set
		mixer.SetFloat ("Headset_Highpass", 1500f);
		mixer.SetFloat ("Headset_Lowpass", 3600f);

		//Effect is now Turned On
		isFilterTurnedOn = true;

	}

	public static void UnFilterHeadsetSound(){
		// Grab the mixer
		AudioMixer mixer = AudioManager.Instance.MixerSettings.SpatializerMixer;
		//The setting 10 hz/ 22000hz is the current unfiltered setting

		mixer.SetFloat ("Headset_Highpass", 10f);
		mixer.SetFloat ("Headset_Lowpass", 22000f);

		//Effect is now Turned off
		isFilterTurnedOn = false;
	}
}
