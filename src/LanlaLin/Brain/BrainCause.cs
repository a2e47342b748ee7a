using System;
using UnityEngine;

namespace LanlaLin.Brain {
	/// <summary>
	/// A cause node causes the brain to kick-in after a certain condition is met.
	/// </summary>
    [Serializable]
	public class BrainCause  {
				
		/// <summary>
		/// Unity serializes these fields; at runtime they are read through the getters below and
		/// only the EditorSet methods write them.
		/// </summary>
		[SerializeField]
		private WorldEventData worldEventData;
		
		[SerializeField]
		private WorldItemData worldItemData1;
		[SerializeField]
		private WorldItemData worldItemData2;

		[SerializeField]
		private float amount;

		[SerializeField]
		private BrainData brainData;
		[SerializeField]
		private bool brainEventIsLocal = true;


		[SerializeField]
		private bool isPositive = true;

		[SerializeField]
		private bool allowRepeatedContribution = true;
        
		// expose the data - important to realize these values can be read, but they cannot be set except for by the editor for values where it makes sense
		public WorldEventData WorldEventData { get { return worldEventData; } }
		public WorldItemData WorldItemData1 { get { return worldItemData1; } }
		public WorldItemData WorldItemData2 { get { return worldItemData2; } }
		public bool BrainEventIsLocal { get { return brainEventIsLocal; } }
		public BrainData BrainData { get { return brainData; } }

		public float Amount { get { return amount; } }
		public bool IsPositive { get { return isPositive; } }
		public bool AllowRepeatedContribution { get { return allowRepeatedContribution; } }


		public BrainCause() {
			
		}

		/// <summary>
		/// This constructor lets us pre-add an unignorable event easily, for things like Completion events, which we always need
		/// </summary>
		public BrainCause(WorldEventData defaultWorldEvent) {
			// Only the event is set. Amount stays 0, and the three bools keep their declared
			// default of true.
			worldEventData = defaultWorldEvent;
		}

		/// <summary>
		/// Used by the editor to set the value
		/// </summary>
		public void EditorSetWorldEventData(WorldEventData data) {
			worldEventData = data;
		}

		/// <summary>
		/// Used by the editor to set the value
		/// </summary>
		public void EditorSetAmount(float amt) {
			amount = amt;
		}
		
		/// <summary>
		/// Used by the editor to set the value
		/// </summary>
		public void EditorSetIsPositive(bool isPos) {
			isPositive = isPos;
		}
		
		/// <summary>
		/// Used by the editor to set the value
		/// </summary>
		public void EditorSetAllowRepeat(bool repeat) {
			allowRepeatedContribution = repeat;
		}
		
		/// <summary>
		/// Used by the editor to set the value
		/// </summary>
		public void EditorSetWorldItem1(WorldItemData wi) {
			worldItemData1 = wi;
		}

		/// <summary>
		/// Used by the editor to set the value
		/// </summary>
		public void EditorSetWorldItem2(WorldItemData wi) {
			worldItemData2 = wi;
		}
		
		/// <summary>
		/// Used by the editor to set the value
		/// </summary>
		public void EditorSetBrainEventIsLocal(bool l) {
			brainEventIsLocal = l;
		}
		
		/// <summary>
		/// Used by the editor to set the value
		/// </summary>
		public void EditorSetBrainData(BrainData data) {
			brainData = data;
		}
		
		/// <summary>
		/// BrainData is a ScriptableObject, so the copy points at the same asset rather than a
		/// duplicate. A field added to this class must also be set here, or copies will drop it.
		/// </summary>
		public BrainCause Copy()
		{
			BrainCause copy = new BrainCause();
			copy.EditorSetWorldEventData(worldEventData);
			copy.EditorSetAmount(amount);
			copy.EditorSetIsPositive(isPositive);
			copy.EditorSetAllowRepeat(allowRepeatedContribution);
			copy.EditorSetWorldItem1(worldItemData1);
			copy.EditorSetWorldItem2(worldItemData2);
			copy.EditorSetBrainEventIsLocal(brainEventIsLocal);
			copy.EditorSetBrainData(brainData);
			return copy;
		}
		
		
    }
}
