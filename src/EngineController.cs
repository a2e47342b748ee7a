/*
 * Counts completion events from its engine parts. When the count reaches the number of parts, it
 * tweens the powered wire to white and reports USED for the engine. CompleteEnginePart lets
 * callers complete a part by matching its world item data.
 */
using UnityEngine;
using LanlaLin;

public class EngineController : MonoBehaviour
{
	private const float POWER_ON_ANIM_DURATION = 1f;

	[SerializeField]
	private EnginePartController[] engineParts;

	[SerializeField]
	private WorldItem myWorldItem;

	[SerializeField]
	private Renderer poweredWireRenderer;

	/// <summary>
	/// EnginePartController.CompleteEnginePart returns early for a part that is already complete,
	/// so a second call on the same part does not raise another event.
	/// </summary>
	private int numPartsComplete;

	private void OnEnable()
	{
		for (int i = 0; i < engineParts.Length; i++)
		{
			engineParts[i].OnEnginePartComplete += EnginePartComplete;
		}
	}

	private void OnDisable()
	{
		for (int i = 0; i < engineParts.Length; i++)
		{
			engineParts[i].OnEnginePartComplete -= EnginePartComplete;
		}
	}

	public void CompleteEnginePart(WorldItemData data)
	{
		for (int i = 0; i < engineParts.Length; i++)
		{
			// The first part with matching data wins. The return means later parts with the same
			// data are left alone.
			if (engineParts[i].PartWorldItem.Data == data)
			{
				engineParts[i].CompleteEnginePart();
				return;
			}
		}
		Debug.LogWarning("Attempted to complete engine part with data: " + data.name + " but no such part exists!");
	}

	private void EnginePartComplete(EnginePartController enginePart)
	{
		numPartsComplete++;
		if (numPartsComplete >= engineParts.Length)
		{
			Go.to(poweredWireRenderer, POWER_ON_ANIM_DURATION, new GoTweenConfig().materialColor(Color.white, "_Color", false).setEaseType(GoEaseType.CircIn));

			WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "USED");
		}
	}
}
