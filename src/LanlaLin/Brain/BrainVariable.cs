using System;
using UnityEngine;

namespace LanlaLin.Brain {
	/// <summary>
	/// A brain variable is a simple cause group with an ID that serves as an indicator of how many times it needs to pass from any given node
	/// </summary>
    [Serializable]
	public class BrainVariable  {
		/// <summary>
		/// Stored by integer value; append new comparisons at the end.
		/// </summary>
		public enum BrainVariableComparisonTypes {
			IsEqualTo,
			IsNotEqualTo,
			IsLessThan,
			IsLessThanOrEqualTo,
			IsGreaterThan,
			IsGreaterThanOrEqualTo
		}
		
		public enum BrainVariableDataTypes {
			Bool,
			Int
		}


		
		[SerializeField]
		private string id;

		[SerializeField]
		private BrainVariableDataTypes dataType;
		
		[SerializeField]
		private BrainCauseGroup causeGroup;
		
		/// <summary>
		/// The constructor leaves causeGroup unset, so CauseGroup may be null on a variable built
		/// in code.
		/// </summary>
		public BrainVariable(string _id, BrainVariableDataTypes _dataType)
		{
			id = _id;
			dataType = _dataType;
		}

		/// <summary>
		/// The variable ID for this entry
		/// </summary>
		public string ID {
			get { return id; }
		}
		
		/// <summary>
		/// Resolves whether this should be read as an inter or a bool
		/// </summary>
		public BrainVariableDataTypes DataType {
			get { return dataType; }
		}
		
		/// <summary>
		/// The cause group specified for this variable
		/// </summary>
		public BrainCauseGroup CauseGroup {
			get { return causeGroup; }
		}
    }
}
