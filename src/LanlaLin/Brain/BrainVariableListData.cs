/*
 * An asset holding a list of BrainVariable entries, each with a string ID, a data type and a cause
 * group.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Brain {
	[CreateAssetMenu(menuName="LanlaLin/BrainVariableListData", order=-99)]
    public class BrainVariableListData : ScriptableObject {

		[SerializeField]
        private List<BrainVariable> variables = new List<BrainVariable>();
		
		/// <summary>
		/// The live list is returned, so changes made through it change the asset itself.
		/// </summary>
		public List<BrainVariable> Variables {
			get { return variables; }
		}
    }
}
