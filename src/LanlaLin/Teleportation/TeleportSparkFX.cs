/*
 * Coroutine that restarts the spark animation and, one second later, restarts the smoke particles;
 * callers must run it through StartCoroutine.
 */
using System.Collections;
using UnityEngine;

namespace LanlaLin.Teleportation
{
	public class TeleportSparkFX : MonoBehaviour
	{
		[SerializeField] private ParticleSystem particleSystemTeleportSmoke;
		[SerializeField] private Animation anim;

		public IEnumerator PlaySpark()
		{
			anim.Stop();
			anim.Play();
			yield return new WaitForSeconds(1f);
			particleSystemTeleportSmoke.Stop();
			particleSystemTeleportSmoke.Play();
		}

	}
}
