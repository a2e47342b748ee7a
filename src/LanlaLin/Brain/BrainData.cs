using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Brain {
	[CreateAssetMenu(menuName="LanlaLin/BrainData", order=-100)]
    public class BrainData : ScriptableObject {

        /// <summary>
        /// Defaults to 0, which is also BrainNode's default ID.
        /// </summary>
        [SerializeField]
        private int startingNodeID;
		
		/// <summary>
		/// Starts at 1; only EditorSetVersionNumber changes it.
		/// </summary>
		[SerializeField]
		private int versionNumber = 1;
		
		[SerializeField]
		private List<BrainNode> nodes = new List<BrainNode>();

        public int VersionNumber {get {return versionNumber;}}


		public void EditorSetVersionNumber(int v) {
			versionNumber = v;
		}

		public List<BrainNode> Nodes {
			get {
				return nodes;
			}
		}

		public int StartingNodeID { get { return startingNodeID; } }
		
		public void EditorSetStartingNodeID(int i) {
			startingNodeID = i;
		}
		
		
		/// <summary>
		/// Used by the editor to switch between brain nodes
		/// </summary>
		public BrainNode GetNodeByName(string n)
		{
			// Names may repeat, so this returns the first match in list order and later nodes with
			// that name are unreachable by name. It returns null when no node matches.
			for (int i=0;i<nodes.Count;i++)
			{
				if (nodes[i].Name == n) {
					return nodes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Used by the editor so people can check if they have to rename their node
		/// </summary>
		public int GetCountOfNodesWithName(string n)
		{
			int count = 0;
			for (int i=0;i<nodes.Count;i++)
			{
				if (nodes[i].Name == n) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Returns a node with the specified ID, or null if no such node exists.  Usually used by the editor.
		/// </summary>
		public BrainNode GetNodeByID(int id)
		{
			// A linear scan returning the first match. IDs are not checked for uniqueness here, so
			// a duplicate ID hides the later node.
			for (int i=0;i<nodes.Count;i++)
			{
				if (nodes[i].ID == id) {
					return nodes[i];
				}
			}
			return null;
		}
    }
}
