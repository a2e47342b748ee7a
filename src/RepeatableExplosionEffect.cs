/*
 * Replays the animation and every assigned particle system each time the object is enabled, so
 * toggling it off and on repeats the effect.
 */
using UnityEngine;

public class RepeatableExplosionEffect : MonoBehaviour {
	[SerializeField]
	private Animation animToPlay;
	[SerializeField]
	private ParticleSystem[] pfxToPlay;
	[SerializeField]
	private float lengthOfEffect = 1;

	void OnEnable() {
		if (this.animToPlay != null) {
			this.animToPlay.Play();
		}

		if (this.pfxToPlay != null) {
			for (int i = 0; i < this.pfxToPlay.Length; i++) {
				this.pfxToPlay[i].Play();
			}
		}
	}
}
