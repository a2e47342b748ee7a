using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Brain {

	/// <summary>
	/// A container for custom BrainCauses to let us specify different effects
	/// </summary>
    [Serializable]
	public class BrainCauseGroup  {

		/// <summary>
		/// Holds the causes of this group
		/// </summary>
		public List<BrainCause> Causes {
			get { return causes; }
		}
		
		/// <summary>
		/// Defines how this cause group will behave when you try to check for the completion of its causes
		/// </summary>
		public LogicTypes LogicType {
			get { return logicType; }
		}
		
		/// <summary>
		/// Defines how many causes need to execute before this cause group will complete - this number does not need to match the number of causes - extras will work
		/// </summary>
		public int NumberRequiredToComplete {
			get { return numberRequiredToComplete; }
		}
		
		/// <summary>
		/// If true, the status count for this brain will be zeroed-out upon the next execution
		/// </summary>
		public bool ResetOnComplete {
			get { return resetOnComplete; }
		}
		
		
		[SerializeField]
		private LogicTypes logicType = LogicTypes.ExecuteOnAllComplete;
		
		
		[SerializeField]
		private bool resetOnComplete = false;
		
		[SerializeField]
		private int numberRequiredToComplete = 1;

		[SerializeField]
		private List<BrainCause> causes = new List<BrainCause>();

		public BrainCauseGroup()
		{
			
		}
		
	
		public void EditorSetLogicType(LogicTypes type) {
			logicType = type;
		}

		public void EditorSetNumberRequiredToComplete(int num) {
			numberRequiredToComplete = num;
		}
		
		public void EditorSetResetOnComplete(bool reset) {
			resetOnComplete = reset;
		}
		
		/// <summary>
		/// Deep copy: each cause is copied, so editing the copy's causes never touches the source
		/// group.
		/// </summary>
		public BrainCauseGroup Copy()
		{
			BrainCauseGroup copy = new BrainCauseGroup();
			copy.EditorSetLogicType(logicType);
			copy.EditorSetNumberRequiredToComplete(numberRequiredToComplete);
			copy.EditorSetResetOnComplete(resetOnComplete);
			
			// The list is rebuilt from copies and is not shared with the source.
			copy.Causes.Clear();
			for (int i=0;i<causes.Count;i++)
			{
				copy.Causes.Add(causes[i].Copy());
			}
			
			return copy;
		}
		
		/// <summary>
		/// Unity stores enums by their integer value, so reordering or inserting members changes
		/// the meaning of saved assets. Add new members at the end.
		/// </summary>
		public enum LogicTypes {
			/// <summary>
			/// This is the classic way - all causes must execute before the cause group is considered complete. Duplicate executions don't allow this to return true.
			/// </summary>
			ExecuteOnAllComplete,
			ExecuteOnAnyComplete,
			/// <summary>
			/// This is about causing a brain to trigger after a threshold of times instead of needing to wait until every cause has executed
			/// </summary>
			ExecuteAfterNumberComplete
		}
    }
}
