using UnityEngine;
using LanlaLin.Audio;

public class SpeakerMusicController : MonoBehaviour 
{
	public static SpeakerMusicController Instance;
	[SerializeField]
	private AudioSourceHelper lorvevelAudioSource;
	// Use this for initialization
	void Start () 
	{
		// Assigned in Start, so code running in another object's Awake sees null. The last speaker
		// to start wins.
		Instance = this;
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	public void PlayMusic(AudioClip clip)
	{
		lorvevelAudioSource.Play(clip);
	}
}
