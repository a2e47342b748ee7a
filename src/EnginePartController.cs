using System;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

/// <summary>
/// Base for engine parts. It tracks a one-way complete state, raises OnEnginePartComplete once, and
/// drives glow, pulses and particles.
/// </summary>
public class EnginePartController : MonoBehaviour
{
	public event Action<EnginePartController> OnEnginePartComplete;

	[SerializeField]
	private WorldItem myWorldItem;
	public WorldItem PartWorldItem { get { return myWorldItem; } }

	[SerializeField]
	private MeshRenderer[] emissionRenderers;

	[SerializeField]
	private EmissivePulseController[] pulseControllers;

	[SerializeField]
	private ParticleSystem[] particleSystems;

	[SerializeField]
	private AudioClip completeAudioClip;
	public AudioClip CompleteAudioClip { get { return completeAudioClip; } }

	[Header("Part Specific Settings")]
	protected bool isComplete = false;
	public bool IsComplete { get { return isComplete; } }

	private void Awake()
	{
		// Disable glow of internal mesh
		for (int i = 0; i < emissionRenderers.Length; i++)
		{
			// Reading .material gives each renderer its own material instance, so blacking out one
			// part leaves others sharing the material unchanged.
			emissionRenderers[i].material.SetColor("_EmissionColor", Color.black);
		}

		// Disable any emission pulses
		if (pulseControllers.Length > 0)
		{
			for (int i = 0; i < pulseControllers.Length; i++)
			{
				pulseControllers[i].enabled = false;
			}
		}
	}

	/// <summary>
	/// Triggers the "Complete" animation for the engine part.
	/// </summary>
	public virtual void CompleteEnginePart()
	{
		// If complete state already entered, do not repeat completion routine
		if (isComplete)
			return;

		// Set before the event is raised, so a handler that calls back into this method returns
		// early.
		isComplete = true;

		if (OnEnginePartComplete != null)
		{
			OnEnginePartComplete(this);
			if (completeAudioClip != null)
			{
				AudioManager.Instance.Play(completeAudioClip, transform.position, 1f, 1f);
			}
		}

		// ACTIVATED is sent on the first completion whether or not anything is subscribed.
		WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "ACTIVATED");

		// Internal Glow (Display as completed; set intensity to white)
		for (int i = 0; i < emissionRenderers.Length; i++)
		{
			emissionRenderers[i].material.SetColor("_EmissionColor", Color.white);
		}

		// Emissive Pulse Controller (Triggers pulse and external light sources)
		for (int i = 0; i < pulseControllers.Length; i++)
		{
			pulseControllers[i].enabled = true;
		}

		// Particle Effects
		if (particleSystems != null && particleSystems.Length > 0)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				particleSystems[i].Play(true);
			}
		}
	}

	public virtual void FailEnginePart()
	{
		// Failure only reports the event and never changes isComplete.
		WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "FAILED");
	}
}
