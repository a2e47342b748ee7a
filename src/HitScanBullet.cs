/*
 * Moves a ray forward by a fixed step each frame, casting ahead of it and drawing a short line at
 * its origin. On the first hit it damages an IDamageable on the collider or, failing that, one on
 * the attached rigidbody. It then pushes the rigidbody and plays the impact effect at the hit
 * point. Reaching a hit or passing range marks the bullet finished, and one frame later it is
 * handed to the pool listener or deactivated.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Hit-scan bullet that advances a ray each frame and damages the first thing it hits.
/// </summary>
public class HitScanBullet : DamageInstigator
{
	public event Action<HitScanBullet> OnReadyToBeReleasedToPool;

	[SerializeField] private LineRenderer bulletRenderer = null;
	[SerializeField] private float bulletLineLength = 1.0f;
	[SerializeField] private LayerMask layerMask = 0;
	[SerializeField] private float damage = 1.0f;
	[SerializeField] private float range;
	[SerializeField] private float speed;
	[SerializeField] private float impactForce = 1.0f;

	private Ray ray = new Ray();
	private RaycastHit hit = new RaycastHit();

	private float distanceTravelled = 0.0f;

	[SerializeField]
	private ParticleSystem impactFx = null;
	[SerializeField]
	private QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal;

	private bool finished = false;

	private void Start()
	{
		// Detaching the effect lets it stay at the impact point while the bullet moves on or is
		// deactivated.
		impactFx.transform.SetParent(transform.GetTransientSceneRoot(), false);
		impactFx.gameObject.SetActive (false);
	}

	private void OnEnable()
	{
		bulletRenderer.enabled = true;

		distanceTravelled = 0.0f;

		// The ray starts from wherever the object is when enabled, so it must be placed and aimed
		// before activation.
		ray.origin = transform.position;
		ray.direction = transform.forward;

		impactFx.gameObject.SetActive (false);

		finished = false;
	}

	private void OnDisable()
	{
		bulletRenderer.SetPosition(0, Vector3.zero);
		bulletRenderer.SetPosition(1, Vector3.zero);
		bulletRenderer.enabled = false;
	}

	private void Update()
	{
		// A finished bullet waits for its release and neither moves nor hits again.
		if (finished)
		{
			return;
		}
		if (distanceTravelled <= range)
		{
			// Example: speed 1 with a 0.02 s frame gives a step of 1 unit.
			float moveDistance = speed * Time.deltaTime * 50;

			// Casting 1.5 steps ahead overlaps the next step, so no gap is left between
			// consecutive casts.
			if (Physics.Raycast(ray, out hit, moveDistance * 1.5f, layerMask, triggerInteraction))
			{
				IDamageable d = hit.collider.GetComponent<IDamageable>();
				if (d != null)
				{
					d.Hit(damage, hit.point, this);

				}
				else if (d == null)
				{
					if (hit.rigidbody)
					{
						d = hit.rigidbody.GetComponent<IDamageable>();
						// True only when the rigidbody's layer bit is already in the mask: layer 8
						// adds 256, which leaves the value unchanged only if that bit is set.
						bool canDamageUsingMask = layerMask.value == (layerMask.value | (1 << hit.rigidbody.gameObject.layer));

						if (canDamageUsingMask && d != null)
						{
							d.Hit(damage, hit.point, this);
						}
					}
				}

				if (hit.rigidbody != null)
				{
					hit.rigidbody.AddForce(transform.forward * impactForce, ForceMode.Impulse);
				}
				bulletRenderer.SetPosition (0, ray.origin);
				bulletRenderer.SetPosition(1, ray.origin + ray.direction * bulletLineLength);

				impactFx.gameObject.SetActive (true);
				impactFx.Play();
				impactFx.transform.position = hit.point;
				impactFx.transform.LookAt(hit.point - hit.normal);

				Finished();
			}
			else
			{
				bulletRenderer.SetPosition (0, ray.origin);
				bulletRenderer.SetPosition(1, ray.origin + ray.direction * bulletLineLength);

				ray.origin += ray.direction * moveDistance;
				distanceTravelled += moveDistance;
			}
		}
		else
		{
			Finished();
		}
	}

	private void Finished()
	{
		finished = true;
		StartCoroutine(DelayedFinished());
	}

	private IEnumerator DelayedFinished()
	{
		yield return null;

		if (OnReadyToBeReleasedToPool != null)
		{
			OnReadyToBeReleasedToPool(this);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
