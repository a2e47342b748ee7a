/*
 * Lets a grabbable hinge lever toggle the playspace scalar between 1 and modifiedHeightScalar, and
 * scales each hand's interaction controller by the inverse. On enable, after a 0.1-second wait,
 * the lever is locked at the end that matches the current scalar: upper for 1, lower otherwise.
 * The lock handlers are subscribed only after that, and they also ignore initial locks. Later user
 * locks then apply the new scalar.
 */
namespace LanlaLin
{
	using System.Collections;
	using UnityEngine;

	public class HeightLeverController : MonoBehaviour
	{
		[SerializeField] private GrabbableHinge heightHinge;
		[SerializeField] private float modifiedHeightScalar = 1.25f;

		private Vector3 cachedPlayerLocation;

		private void OnEnable()
		{
			this.StartCoroutine(this.DelayedEnable());
		}

		private IEnumerator DelayedEnable()
		{
			yield return new WaitForSeconds(.1f);
			if (LanlaLinStorage.no_instantiate_instance.PlayspaceScalar == 1)
			{
				this.heightHinge.Unlock(true, false);
				this.heightHinge.LockUpper(false, true);
			}
			else
			{
				this.heightHinge.Unlock(true, false);
				this.heightHinge.LockLower(false, true);
			}

			// Handlers are added only here, after the delay, while OnDisable removes them at once.
			this.heightHinge.OnUpperLocked += this.HeightSlider_UpperLocked;
			this.heightHinge.OnLowerLocked += this.HeightSlider_LowerLocked;
		}

		private void OnDisable()
		{
			this.heightHinge.OnUpperLocked -= this.HeightSlider_UpperLocked;
			this.heightHinge.OnLowerLocked -= this.HeightSlider_LowerLocked;
		}

		private void HeightSlider_LowerLocked(GrabbableHinge slider, bool isInitial)
		{
			if (isInitial)
			{
				return;
			}

			this.SetHeightScalar(this.modifiedHeightScalar);
		}

		private void HeightSlider_UpperLocked(GrabbableHinge slider, bool isInitial)
		{
			if (isInitial)
			{
				return;
			}

			this.SetHeightScalar(1f);
		}

		private void SetHeightScalar(float heightScalar)
		{
			LanlaLinStorage.no_instantiate_instance.SetPlayspaceScalar(heightScalar);
			MasterHMDAndInputController hmdAndInputController = LanlaLinStorage.no_instantiate_instance.MasterHMDAndInputController;
			for (int i = 0; i < hmdAndInputController.Hands.Count; i++)
			{
				// Hands are shrunk by the inverse of the scalar; for example, a scalar of 1.25
				// gives each hand controller a local scale of 0.8, and 1 restores scale 1.
				hmdAndInputController.Hands[i].InteractionHandController.transform.localScale = Vector3.one * (1 / heightScalar);
			}
		}
	}
}
