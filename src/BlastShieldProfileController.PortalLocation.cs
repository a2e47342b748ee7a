/*
 * Holds one portal destination (the target portal's data, its label text and its scene name) and
 * links to its neighbours in the controller's circular list of locations.
 */
using LanlaLin;
using UnityEngine;

public partial class BlastShieldProfileController
{
	[System.Serializable]
	private class PortalLocation
	{
		[SerializeField]
		public UniqueObjectData targetPortalData;
		[SerializeField]
		[Tooltip("The name that will be shown on the portal location screen.")]
		public string displayName;
		[SerializeField]
		public string sceneName;
		/// <summary>
		/// AddNewPortalLocation sets these links so that the nodes form a ring, with the last
		/// node's next pointing at the first.
		/// </summary>
		private PortalLocation prev;
		private PortalLocation next;

		public bool canUseThisLocation = true;

		public PortalLocation(UniqueObjectData data, string name, string scene)
		{
			targetPortalData = data;
			displayName = name;
			sceneName = scene;
		}

		public void SetPrev(PortalLocation loc) { prev = loc; }
		public PortalLocation GetPrev() { return prev; }
		public void SetNext(PortalLocation loc) { next = loc; }
		public PortalLocation GetNext() { return next; }
	}
}
