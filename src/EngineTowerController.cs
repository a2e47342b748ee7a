using UnityEngine;
using LanlaLin;

public class EngineTowerController : EnginePartController
{
	[SerializeField]
	private AttachablePoint seedAttachpoint;

	private void OnEnable()
	{
		seedAttachpoint.OnObjectWasAttached += ObjectWasAttached;
	}

	private void OnDisable()
	{
		seedAttachpoint.OnObjectWasAttached -= ObjectWasAttached;
	}

	private void ObjectWasAttached(AttachablePoint point, AttachableItem item)
	{
		CompleteEnginePart();
	}

	/// <summary>
	/// When completion comes while the seed point is empty, a seed is refilled first so
	/// AttachedItems[0] exists below.
	/// </summary>
	public override void CompleteEnginePart()
	{
		base.CompleteEnginePart();
		if (!seedAttachpoint.IsOccupied)
		{
			seedAttachpoint.RefillOneItemImmediate();
		}
		//Prevent the seed from being picked back up (remains attached until you tip the seed into the holder)
		seedAttachpoint.AttachedItems[0].GetComponent<GrabbableItem>().enabled = false;
	}
}
