/*
 * Runs one node of a brain. Each of the node's effects gets a BrainEffectInstance at the same
 * index as in node.Effects, and that index is the key for scheduling, firing, cancelling and
 * chaining. Execute chooses which effects start from the node's execute type and schedules each
 * through TimeManager after its delay. When an effect fires it is raised through
 * OnEffectNeedsToExecute, and a following WithPrevious effect is scheduled then; a following
 * AfterPrevious effect waits for the completion. The isRunning flag gates these steps, and
 * CancelExecution clears it, the pending timers and any variable callbacks the effects registered.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace LanlaLin.Brain {
	public class BrainNodeStatusController
	{

		BrainNode node;
		public BrainNode Node {
			get {
				return node;
			}
		}

		BrainDataStatusController parentDataStatus;
		public BrainDataStatusController ParentDataStatus {
			get {
				return parentDataStatus;
			}
		}

		/// <summary>
		/// False until Execute and again after CancelExecution; while false, effects that fire are
		/// dropped and no AfterPrevious or WithPrevious follower is scheduled.
		/// </summary>
		bool isRunning = false;
		public bool IsRunning {
			get {
				return isRunning;
			}
		}

		BrainEffectInstance[] effectStatusControllersList;
        public BrainEffectInstance[] EffectStatusControllersList {
			get {
				return effectStatusControllersList;
			}
		}

        /// <summary>
        /// Indexes of Normal effects, the only ones Execute starts directly in ExecuteInOrder
        /// mode. An AfterPrevious or WithPrevious effect at index 0 has no predecessor, so in that
        /// mode it never starts.
        /// </summary>
        List<int> indexesThatDontDependOnLinks;

        /// <summary>
        /// One entry per scheduled call that has not fired yet, kept so CancelExecution can cancel
        /// each timer by its index.
        /// </summary>
        List<PendingEffectInfo> pendingEffects;

		public BrainNodeStatusController(BrainNode _node, BrainDataStatusController _parentDataStatus)
		{
			node = _node;
			parentDataStatus = _parentDataStatus;
            pendingEffects = new List<PendingEffectInfo>();


			// Slot i holds the instance for node.Effects[i]; the chaining code relies on index + 1
			// being the next effect in the node.
			effectStatusControllersList = new BrainEffectInstance[_node.Effects.Count];

            indexesThatDontDependOnLinks = new List<int>();

			//build effect controllers
			for (int i = 0;i < node.Effects.Count;i++) {
				BrainEffectInstance controller = new BrainEffectInstance(node.Effects[i], this);
				effectStatusControllersList[i] = controller;
				
				controller.OnEffectCompleted += EffectCompleted;

                if (node.Effects[i].TimingMode == BrainEffect.EffectTimingModes.Normal) {
                    indexesThatDontDependOnLinks.Add(i);
                }
			}

		}

		public Action<BrainEffectInstance, BrainNodeStatusController> OnEffectCompletedWithinNode;
        /// <summary>
        /// Chains AfterPrevious effects: with effects [Normal, AfterPrevious], completing index 0
        /// schedules index 1. The completion is still forwarded through OnEffectCompletedWithinNode
        /// when the node is not running.
        /// </summary>
        void EffectCompleted(BrainEffectInstance effect) {

            if (isRunning) {
                
                //if the next effect is AfterPrevious, execute it
                int index = Array.IndexOf(effectStatusControllersList, effect);
                if (index >= 0 && index < effectStatusControllersList.Length - 1) {
                    BrainEffectInstance nextEffect = effectStatusControllersList[index + 1];
                    if (nextEffect.Effect.TimingMode == BrainEffect.EffectTimingModes.AfterPrevious) {
                        ExecuteEffectWithDelay(index + 1);
                    }
                }

            }

            if (OnEffectCompletedWithinNode != null) {
                OnEffectCompletedWithinNode(effect, this);
            }
        }


        public Action<BrainNodeStatusController> OnNodeExecutionCancelled;
		public void CancelExecution() {
			isRunning = false;

			if (OnNodeExecutionCancelled != null) {
				OnNodeExecutionCancelled(this);
			}

            // Any variable condition an effect is still waiting on is cancelled, so it cannot call
            // back after the node stops.
            for (int i = 0; i < effectStatusControllersList.Length; i++) {
                BrainManager.Instance.VariableListStatus.CancelVariableCallback(effectStatusControllersList[i]);
            }

            for (int i = 0; i < pendingEffects.Count; i++) {
                TimeManager.CancelInvoke(EffectFired, pendingEffects[i].Index);
            }
            pendingEffects.Clear();
		}

        public Action<BrainNodeStatusController,BrainEffectInstance> OnEffectNeedsToExecute;
        public void Execute() {
            // With InterruptSelf a new run first cancels the old one; otherwise effects still
            // pending from an earlier run stay scheduled alongside the new ones.
            if (node.InterruptType == BrainNode.InterruptTypes.InterruptSelf) {
                CancelExecution();
            }

            isRunning = true;



            switch (node.ExecuteType) {
                case BrainNode.ExecuteTypes.ExecuteInOrder:
                    for (int i = 0; i < indexesThatDontDependOnLinks.Count; i++) {
                        ExecuteEffectWithDelay(indexesThatDontDependOnLinks[i]);
                    }
                    break;

                case BrainNode.ExecuteTypes.OneRandomEffect:
                    if (node.Effects.Count >= 1) {
                        // Unity's integer Random.Range excludes the maximum, so with 4 effects the
                        // index is 0 to 3. Timing modes are ignored when picking, but the picked
                        // effect can still chain to its followers.
                        ExecuteEffectWithDelay(UnityEngine.Random.Range(0, node.Effects.Count));
                    }
                    break;

                case BrainNode.ExecuteTypes.OneRandomEffectNonRepeating:
                    if (node.Effects.Count == 1) {
                        ExecuteEffectWithDelay(0);
                    }
                    else if (node.Effects.Count > 1) {
                        List<int> indexesToPickFrom = new List<int>();
                        for (int i = 0; i < node.Effects.Count; i++) {
                            indexesToPickFrom.Add(i);
                        }
                        // Example: with 3 effects and lastRandomEffect 1, the pick is from {0, 2}.
                        // On the first run lastRandomEffect is -1, so every index is a candidate;
                        // the single-effect branch never updates it.
                        if (indexesToPickFrom.Contains(lastRandomEffect)) {
                            indexesToPickFrom.Remove(lastRandomEffect);
                        }

                        int newEffectIndex = indexesToPickFrom[UnityEngine.Random.Range(0,indexesToPickFrom.Count)];
                        lastRandomEffect = newEffectIndex;

                        ExecuteEffectWithDelay(newEffectIndex);
                    }
                    break;

                default:
                    break;

            }
                   
        }

        int lastRandomEffect = -1;

		void ExecuteEffectWithDelay(int index) {
            if (isRunning) {
                // A zero delay is still scheduled 0.001 s ahead, so the effect fires through
                // EffectFired via the TimeManager rather than inside the caller.
                if (node.Effects[index].DelayTime == 0) {
                    pendingEffects.Add(new PendingEffectInfo(node.Effects[index], index));
                    TimeManager.Invoke(EffectFired, index, .001f);
                }
                else {
                    pendingEffects.Add(new PendingEffectInfo(node.Effects[index], index));
                    TimeManager.Invoke(EffectFired, index, node.Effects[index].DelayTime);
                }
            }
		}

        void EffectFired(int index) {
            BrainEffectInstance effect = effectStatusControllersList[index];

            //remove from list
            for (int i = 0; i < pendingEffects.Count; i++) {
                // Removes only the first entry with this index, leaving any other entry for the
                // same index scheduled by a later Execute.
                if (pendingEffects[i].Index == index) {
                    pendingEffects.RemoveAt(i);
                    break;
                }
            }

            //execute effect
            if (isRunning) {
                if (OnEffectNeedsToExecute != null) {
                    OnEffectNeedsToExecute(this, effect);
                }

                //if the next effect is WithPrevious, execute it
                if (index >= 0 && index < effectStatusControllersList.Length - 1) {
                    BrainEffectInstance nextEffect = effectStatusControllersList[index + 1];
                    if (nextEffect.Effect.TimingMode == BrainEffect.EffectTimingModes.WithPrevious) {
                        ExecuteEffectWithDelay(index + 1);
                    }
                }
            }
        }
	}
    

    /// <summary>
    /// Records one scheduled effect with its index; the index is what removal and cancellation
    /// match on.
    /// </summary>
    public class PendingEffectInfo {
        BrainEffect effect;
        public BrainEffect Effect {
            get {
                return effect;
            }
        }

        int index;
        public int Index {
            get {
                return index;
            }
        }

        public PendingEffectInfo(BrainEffect _effect, int _index) {
            effect = _effect;
            index = _index;
        }
    }

}
