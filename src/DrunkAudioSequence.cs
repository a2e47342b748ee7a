/*
 * Serializable holder for five groups of audio clips. FormerlySerializedAs lets data saved under
 * the listed older field names load into these fields.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class DrunkAudioSequence
{
	[FormerlySerializedAs("burpingClips")]
	[SerializeField]
	public AudioClip[] BurpingClips;
	
	[FormerlySerializedAs("laughingClips")]
	[SerializeField]
	public AudioClip[] LaughingClips;

	[FormerlySerializedAs("angryClips")]
	[SerializeField]
	public AudioClip[] AngryClips;

	[FormerlySerializedAs("hickupClips")]
	[SerializeField]
	public AudioClip[] HiccupClips;

	[FormerlySerializedAs("DrunkenClips")]
	[SerializeField]
	public AudioClip[] DrunkenClips;
}
