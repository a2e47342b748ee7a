/*
 * Plays a looping clip while a hinge or slider is grabbed, with volume and pitch following how
 * fast its normalized axis value changes. OnEnable takes the GrabbableItem from the hinge if one
 * is set, otherwise from the slider, and subscribes to it; with neither set it only logs a
 * warning. Each grabbed update turns the axis change since the previous update into a speed. The
 * speed is scaled to 0..1 against maxNormalizedVelocityToRespondTo and shaped by the curve. That
 * value then sets volume between 0 and 1 and pitch between minPitch and maxPitch. Release stops
 * the clip.
 */
namespace LanlaLin
{
	using LanlaLin.Audio;
	using UnityEngine;

	public class HingeOrSliderSoundController : MonoBehaviour
	{
		[SerializeField]
		[Header("General")]
		private AudioSourceHelper audioSourceHelper;

		[SerializeField]
		private AudioClip sliderClip;

		[SerializeField]
		[Header("Hinge OR Slider")]
		private GrabbableHinge grabbableHinge;

		[SerializeField]
		private GrabbableSlider grabbableSlider;

		private GrabbableItem grabbableItem;

		private enum GrabbableType
		{
			Hinge,
			Slider
		}

		private float lastNormalizeAxis;
		private bool isGrabbableGrabbed;
		private GrabbableType grabbableType;
		private bool shouldWait;
		private float velocityInfluence;

		[SerializeField]
		[Header("Manipulation Parameters")]
		private float maxNormalizedVelocityToRespondTo = 3;

		[SerializeField]
		private float minPitch = 0.7f;

		[SerializeField]
		private float maxPitch = 1.5f;

		[SerializeField]
		private AnimationCurve audioManipulationCurve = AnimationCurve.Linear(0, 0, 1, 1);

		private void OnEnable()
		{
			if (this.grabbableHinge != null)
			{
				this.grabbableItem = grabbableHinge.GetComponent<GrabbableItem>();
				this.grabbableType = GrabbableType.Hinge;
				// Seeds the previous value so the first grabbed update measures movement from the
				// current position.
				this.lastNormalizeAxis = this.grabbableHinge.NormalizedAxisValue;
			}
			else if (this.grabbableSlider != null)
			{
				this.grabbableItem = grabbableSlider.GetComponent<GrabbableItem>();
				this.grabbableType = GrabbableType.Slider;
				this.lastNormalizeAxis = this.grabbableSlider.NormalizedAxisValue;
			}
			else
			{
				Debug.LogWarning("No Grabbable Hinge or Slider set on Sound Controller " + this.name);
				return;
			}

			this.grabbableItem.OnGrabbedUpdate += this.OnGrabbedUpdate;
			this.grabbableItem.OnGrabbed += this.OnGrabbed;
			this.grabbableItem.OnReleased += this.OnReleased;
		}

		private void OnDisable()
		{
			if (this.grabbableItem == null)
			{
				return;
			}
			this.grabbableItem.OnGrabbedUpdate -= this.OnGrabbedUpdate;
			this.grabbableItem.OnGrabbed -= this.OnGrabbed;
			this.grabbableItem.OnReleased -= this.OnReleased;
		}

		private void OnGrabbed(GrabbableItem obj)
		{
			this.audioSourceHelper.Clip = this.sliderClip;
			this.audioSourceHelper.UnityAudioSource.loop = true;
			// The loop starts silent; volume rises only once OnGrabbedUpdate sees movement.
			this.audioSourceHelper.VolumeScale = 0;
			this.audioSourceHelper.Play();
		}

		private void OnGrabbedUpdate(GrabbableItem obj)
		{
			float currentNormalizeAxis = 0;

			if (this.grabbableType == GrabbableType.Hinge)
			{
				currentNormalizeAxis = this.grabbableHinge.NormalizedAxisValue;
			}
			else if (this.grabbableType == GrabbableType.Slider)
			{
				currentNormalizeAxis = this.grabbableSlider.NormalizedAxisValue;
			}

			// Example: the axis moves 0.02 in a 0.01-second frame, giving a speed of 2 per second;
			// with the default maximum of 3 the influence is about 0.667.
			float normalizedVelocity = Mathf.Abs((currentNormalizeAxis - this.lastNormalizeAxis)/ Time.deltaTime);
			// Speeds at or above the maximum clamp to an influence of 1.
			this.velocityInfluence = Mathf.Min(1, normalizedVelocity / this.maxNormalizedVelocityToRespondTo);
			this.lastNormalizeAxis = currentNormalizeAxis;

			// With the default linear curve, an influence of 0.667 gives volume 0.667 and pitch
			// 0.7 + 0.8 × 0.667, about 1.23.
			this.audioSourceHelper.VolumeScale = Mathf.Lerp(0, 1, this.audioManipulationCurve.Evaluate(this.velocityInfluence));
			this.audioSourceHelper.PitchScale = Mathf.Lerp(this.minPitch, this.maxPitch, this.audioManipulationCurve.Evaluate(this.velocityInfluence));
		}

		private void OnReleased(GrabbableItem obj)
		{
			this.audioSourceHelper.Stop();
		}
	}
}
