/*
 * Drives a shield bubble whose material shows up to maxShockwaves ripples, each stored as a centre
 * and remaining time and written into numbered shader vectors. Enabling starts a power-up phase
 * that plays one large ripple while the collider is off. Afterwards, hits reported by the
 * HurtTarget add ripples, and hits with a player or enemy instigator are reported as world events.
 * Update ages the ripples and refreshes the material, and disabling clears them and triggers the
 * burst effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;

/// <summary>
/// Controls the shield bubble of the car: the power-up effect when enabled,
/// shockwaves where it is hit, a burst when disabled, and reporting who shot it.
/// </summary>
public class RicksCarShieldController : MonoBehaviour 
{
	private class Shockwave
	{
		public Vector3 Center;
		public float TimeLeft;
	}

	[SerializeField] private HurtTarget hurtTarget = null;

	[SerializeField] private MeshRenderer bubbleRenderer = null;
	[SerializeField] private SphereCollider bubbleCollider = null;
	[SerializeField] private ParticleSystem shieldBurstPFX = null;

	private Material bubbleMat = null;
	private int[] shockwaveParamIds = null;

	[SerializeField] private float powerUpDuration = 2.0f;
	[SerializeField] private float powerUpFrequency = 10.0f;

	[SerializeField] private int maxShockwaves = 2;
	[SerializeField] private float shockwaveDuration = 0.5f;

	private float radius = 1f;
	private float halfRadiusSquared = 1f;

	private List<Shockwave> shockwaves = new List<Shockwave>();

	private bool isPoweringUp = false;
	private float origShockwaveMaxRadius = 1.0f;
	private float origShockwaveFrequency = 1.0f;
	private float origShockwaveDuration = 1.0f;
	
	[SerializeField] private WorldItemData playerData = null;
	[SerializeField] private WorldItemData enemyData = null;
	[SerializeField] private WorldItemData carData = null;

	[Header("Audio Settings")]
	[SerializeField] private AudioClip forceFieldStart = null;
	[SerializeField] private AudioClip[] hitClips = null;

	private void Awake()
	{
		// Reading material gives this renderer its own instance, so the shockwave values set here
		// do not change other objects sharing the material.
		bubbleMat = bubbleRenderer.material;
		radius = bubbleCollider.radius * bubbleCollider.transform.localScale.x;
		// This is (radius/2) squared, the minimum squared spacing between a new ripple and a fresh
		// one; radius 2 gives 1.
		halfRadiusSquared = radius * radius * 0.25f;

		shockwaveParamIds = new int[maxShockwaves];

		for (int i = 0; i < maxShockwaves; ++i)
		{
			shockwaveParamIds[i] = Shader.PropertyToID("_ShockwaveParams" + i);
		}

		origShockwaveDuration = shockwaveDuration;
		origShockwaveMaxRadius = bubbleMat.GetFloat("_ShockwaveMaxRadius");
		origShockwaveFrequency = bubbleMat.GetFloat("_ShockwaveFreq");
	}

	private void OnEnable()
	{
		hurtTarget.OnTargetHit += OnHit;

		bubbleRenderer.enabled = true;

		// the collider is disabled while in it 'power up' time for short period of time
		// before it can be interacted with
		bubbleCollider.enabled = false;
		StartCoroutine(PowerUpAsync());
	}

	private void OnDisable()
	{
		StopAllCoroutines();

		hurtTarget.OnTargetHit -= OnHit;

		bubbleRenderer.enabled = false;
		bubbleCollider.enabled = false;

		shockwaves.Clear();
		UpdateBubbleMaterial();

		TimeManager.Invoke(Burst, 0.0001f);

		isPoweringUp = false;
	}

	private IEnumerator PowerUpAsync()
	{
		// During power-up, ripples last the whole power-up, spread to three times the radius and
		// use the power-up frequency; the original values are restored after the wait.
		shockwaveDuration = powerUpDuration;
		bubbleMat.SetFloat("_ShockwaveMaxRadius", radius * 3.0f);
		bubbleMat.SetFloat("_ShockwaveFreq", powerUpFrequency);

		LanlaLin.Audio.AudioManager.Instance.Play(forceFieldStart, transform);

		// Created before isPoweringUp is set, because CreateShockwave ignores every request while
		// that flag is true.
		CreateShockwave(transform.position + transform.up * radius * 1.25f);

		isPoweringUp = true;

		yield return new WaitForSeconds(powerUpDuration);

		shockwaveDuration = origShockwaveDuration;
		bubbleMat.SetFloat("_ShockwaveMaxRadius", origShockwaveMaxRadius);
		bubbleMat.SetFloat("_ShockwaveFreq", origShockwaveFrequency);

		// here we control when the 'bullets' are able to hit it
		bubbleCollider.enabled = true;

		isPoweringUp = false;
	}

	private void Update()
	{
		if (shockwaves.Count > 0)
		{
			for (int i = 0; i < shockwaves.Count; ++i)
			{
				shockwaves[i].TimeLeft -= Time.deltaTime;
				if (shockwaves[i].TimeLeft <= 0)
				{
					// Decrementing i after removal keeps the loop from skipping the entry that
					// slid into this slot.
					shockwaves.RemoveAt(i);
					--i;
				}
			}

			UpdateBubbleMaterial();
		}
	}

	private void UpdateBubbleMaterial()
	{
		for (int i = 0; i < maxShockwaves; ++i)
		{
			if (i < shockwaves.Count)
			{
				Vector4 shockwaveParams = shockwaves[i].Center;
				// w is the fraction of life left: 0.25 s left of 0.5 s gives 0.5.
				shockwaveParams.w = shockwaves[i].TimeLeft / shockwaveDuration;

				bubbleMat.SetVector(shockwaveParamIds[i], shockwaveParams);
			}
			else
			{
				// Unused slots are zeroed so expired ripples vanish from the shader.
				bubbleMat.SetVector(shockwaveParamIds[i], Vector4.zero);
			}
		}
	}

	public void Burst()
	{
		shieldBurstPFX.gameObject.SetActive(true);
		// Reparenting to the parent keeps the world position and lets the burst keep playing once
		// this object is inactive.
		shieldBurstPFX.transform.SetParent(transform.parent, true);
		shieldBurstPFX.Play();
	}

	public void CreateShockwave(Vector3 center)
	{
		if (isPoweringUp)
		{
			return;
		}

		// With all slots used, a ripple is rejected if one still having at least 75% of its life
		// lies within half a radius; with a 0.5 s duration that means one created in the last
		// 0.125 s.
		if (shockwaves.Count >= maxShockwaves)
		{
			bool tooSoon = false;
			for (int i = 0; i < shockwaves.Count; ++i)
			{
				float timePercent = shockwaves[i].TimeLeft / shockwaveDuration;

				// shockwave is allowed to be created when it has about this amount
				// of time left. Otherwise effects get a little spammy
				if (timePercent >= 0.75f)
				{
					Vector3 offset = shockwaves[i].Center - center;

					// enough distance from a recently created shockwave?
					if (offset.sqrMagnitude < halfRadiusSquared)
					{
						tooSoon = true;
						break;
					}
				}
			}

			if (tooSoon)
			{
				return;
			}
		}

		var newShockwave = new Shockwave
		{
			Center = center,
			TimeLeft = shockwaveDuration
		};

		LanlaLin.Audio.AudioManager.Instance.Play(hitClips[Random.Range(0, hitClips.Length)], center, 
		                                 Random.Range(0.7f, 1.0f), Random.Range(0.9f, 1.3f));

		shockwaves.Add(newShockwave);
		// Overflow drops the oldest ripple, at index 0.
		if (shockwaves.Count > maxShockwaves)
		{
			shockwaves.RemoveAt(0);
			UpdateBubbleMaterial();
		}
	}

	private void OnHit(float damage, Vector3 hitPoint, DamageInstigator damageInstigator)
	{
		// Hits without an instigator neither report nor ripple.
		if (damageInstigator == null)
		{
			return;
		}

		WorldItemData instigator = null;

		if(damageInstigator.InstigatorType == DamageInstigatorType.Player)
        {
			instigator = playerData;
        }
        else if(damageInstigator.InstigatorType == DamageInstigatorType.Enemy)
        {
			instigator = enemyData;
        }

		if(instigator != null)
		{
			WorldEventsManager.Instance.EventOccurredItemAppliedToItem(carData, instigator, "SHOT_BY");
		}	

		CreateShockwave(hitPoint);
	}

}
