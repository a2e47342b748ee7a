/*
 * Turns one end of a grabbable hinge into opened and closed notifications. Unlocking that end
 * reports "OPENED", and locking it reports "CLOSED", to WorldEventsManager for the configured item
 * data. Each report then raises the matching C# event. upperLockIsClosed chooses whether the upper
 * or the lower lock counts as closed.
 */
namespace LanlaLin
{
	using System;
	using UnityEngine;

	public class HingeOpenedClosedEventController : MonoBehaviour
	{
		public event Action HingeOpened;

		public event Action HingeClosed;

		[SerializeField]
		private GrabbableHinge hinge;

		[SerializeField]
		private WorldItemData worldItemData;

		[SerializeField]
		private bool upperLockIsClosed;

		private void OnEnable()
		{
			if (upperLockIsClosed)
			{
				this.hinge.OnUpperUnlocked += this.OnHingeOpened;
				this.hinge.OnUpperLocked += this.HingeOnClosed;
			}
			else
			{
				this.hinge.OnLowerUnlocked += this.OnHingeOpened;
				this.hinge.OnLowerLocked += this.HingeOnClosed;
			}
		}

		private void OnDisable()
		{
			// The same flag must pick the same pair of handlers to remove; if upperLockIsClosed
			// changed while enabled, the handlers added in OnEnable would stay attached.
			if (upperLockIsClosed)
			{
				this.hinge.OnUpperUnlocked -= this.OnHingeOpened;
				this.hinge.OnUpperLocked -= this.HingeOnClosed;
			}
			else
			{
				this.hinge.OnLowerUnlocked -= this.OnHingeOpened;
				this.hinge.OnLowerLocked -= this.HingeOnClosed;
			}
		}

		private void OnHingeOpened(GrabbableHinge obj)
		{
			WorldEventsManager.Instance.EventOccurredSingleItem(this.worldItemData, "OPENED");
			if (this.HingeOpened != null)
			{
				this.HingeOpened();
			}
		}

		/// <summary>
		/// isInitial is not checked, so an initial lock of the chosen end also reports CLOSED and
		/// raises HingeClosed.
		/// </summary>
		private void HingeOnClosed(GrabbableHinge obj, bool isInitial = false)
		{
			WorldEventsManager.Instance.EventOccurredSingleItem(this.worldItemData, "CLOSED");
			if (this.HingeClosed != null)
			{
				this.HingeClosed();
			}
		}
	}
}
