using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Brain {

	/// <summary>
	/// A brain node is a grouping of effects indexed for runtime execution
	/// </summary>
    [Serializable]
	public class BrainNode  {
		/// <summary>
		/// Brain nodes are organized in a flat hierarchy based on their ID.
		/// The link from node to node is declared in the ".Effect" class with the nodeIDToTriggerOnComplete field, which lets you clutter
		/// each node with effects that live on nodes you intend to execute in sequence.
		/// </summary>
        public int ID { get { return id; } }
		
		/// <summary>
		/// Not used in the system, but kept for navigation in Unity's editor
		/// </summary>
		public string Name { get { return name; } }
		
		/// <summary>
		/// Not used in the system, but kept for navigation in Unity's editor
		/// </summary>
		public Vector2 Position { get { return position; } }
		
		
		/// <summary>
		/// Describes whether or not an execution call will cancel whatever effects are currently running in this node before starting the new execution.
		/// </summary>
		public InterruptTypes InterruptType { get { return interruptType; } }


		/// <summary>
		/// Decribes how the "node" should run its effects in-order.
		/// If you would like these effects to all execute at once for something like "SayAllTheseLinesAtOnce", set the effects to have a timing mode of "WithPrevious"
		/// </summary>
		public ExecuteTypes ExecuteType { get { return executeType; } }


		/// <summary>
		/// The series of effects to execute within the node, these effects are technically indexed in order, with the last item linking the brain to the next node to run.
		/// </summary>
		public List<BrainEffect> Effects { get { return effects; } }
		
		
		[SerializeField]
		private int id = 0;
		
		[SerializeField]
		private string name = string.Empty;
		
		[SerializeField]
		private Vector2 position = Vector2.zero;
		
		[SerializeField]
		private InterruptTypes interruptType = InterruptTypes.ExecuteAdditively; 
		
		[SerializeField]
		private ExecuteTypes executeType = ExecuteTypes.ExecuteInOrder;
		
		[SerializeField]
		private List<BrainEffect> effects = new List<BrainEffect>();

		/// <summary>
		/// There is no parameterless constructor and no ID setter, so the ID is fixed at
		/// construction. Copy(newID) is the only way to get the same content under another ID.
		/// </summary>
		public BrainNode(int _id)
		{
			id = _id;
		}
		
		public void EditorSetName(string n) {
			name = n;
		}
		
		public void EditorSetPosition(Vector2 pos) {
			position = pos;
		}
		
		public void EditorSetInterruptType(InterruptTypes t) {
			interruptType = t;
		}
		
		public void EditorSetExecuteType(ExecuteTypes t) {
			executeType = t;
		}
		
		/// <summary>
		/// The caller chooses newID; nothing here checks that it is unused in the BrainData.
		/// </summary>
		public BrainNode Copy(int newID)
		{
			BrainNode copy = new BrainNode(newID);
			// An empty name stays empty instead of becoming " copy". Example: "Intro" gives "Intro
			// copy", and copying that gives "Intro copy copy".
			if (name == string.Empty) {
				copy.EditorSetName(string.Empty);
			}
			else {
				copy.EditorSetName(name + " copy");
			}
			
			// Position is not copied, so the copy starts at Vector2.zero in the editor view.
			copy.EditorSetInterruptType(interruptType);
			copy.EditorSetExecuteType(executeType);
			
			copy.effects.Clear();
			
			for (int i=0;i<effects.Count;i++)
			{
				copy.effects.Add(effects[i].Copy());
			}
			return copy;
		}
		
		
		/// <summary>
		/// Explicit values because Unity stores these as integers; keep the numbers when editing.
		/// </summary>
		public enum ExecuteTypes {
			ExecuteInOrder = 0,
			OneRandomEffect = 1,
			OneRandomEffectNonRepeating = 2
		}
		
		public enum InterruptTypes {
			ExecuteAdditively = 0,
			InterruptSelf = 1
		}

    }
}
