using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Brain {

	/// <summary>
	/// The effect is what gets triggered during one of our callback calls, it just holds a reference to a static method and its needed parameters
	/// </summary>
    [Serializable]
	public class BrainEffect {

		/// <summary>
		/// Allows us to cause a brain effect to not execute in order - useful for when you want to have multiple concurrent effects
		/// </summary>
		public EffectTimingModes TimingMode { get { return timingMode; } }
		/// <summary>
		/// Used to add a timer before an effect executes
		/// </summary>
		public float DelayTime { get { return delayTime; } }
		/// <summary>
		/// If true, when this effect is triggered, "this" refers to the status controller of the brain it's being executed by.
		/// If false, the ContextObject tells us where to resolve the object to use instead.
		/// </summary>
		public bool ContextIsSelf { get { return contextIsSelf; } }
		/// <summary>
		/// Points to the UniqueObjectData needed to resolve a brain object for this effect. 
		/// Not needed if contextIsSelf is true.
		/// </summary>
		public UniqueObjectData ContextObject { get { return contextObject; } }
		/// <summary>
		/// The name of the class to call the function on. This is stored as a string to avoid dependency cycles and allow the use of the same function across different brain modules.
		/// The class must inherit from BrainControlledModule, and be on the object we're triggering this function on.
		/// </summary>
		public string ClassName {
			get { return className; }
		}
		
		/// <summary>
		/// Name of the function to call on the class of type BrainControlledModule.
		/// </summary>
		public string FunctionToCall { get { return functionToCall; } }
		
		/// <summary>
		/// Holds all the parameters for a given effect - this lets them be overriden. These get passed in order as the last parameters of your effect function.
		/// </summary>
		public List<BrainParameter> Parameters { get { return parameters; } }
		
		/// <summary>
		/// Manual linking for node transitions is not physically possible, but we can bundle it cleanly into an effect with this function.
		/// </summary>
		public int NodeIDToTriggerOnComplete { get { return nodeIDToTriggerOnComplete; } }
		
		/// <summary>
		/// The declared defaults here are what a new effect, and a Copy before CopySettingsFrom
		/// runs, start with.
		/// </summary>
		[SerializeField]
		private EffectTimingModes timingMode = EffectTimingModes.Normal;

		[SerializeField]
		private float delayTime;

		[SerializeField]
		private bool contextIsSelf;

        [SerializeField]
        private UniqueObjectData contextObject;

        [SerializeField]
        private string className;

        [SerializeField]
		private string functionToCall;

		[SerializeField]
		private List<BrainParameter> parameters = new List<BrainParameter>();
		
		/// <summary>
		/// Defaults to -1 rather than 0, because 0 is BrainNode's default ID and would name a real
		/// node.
		/// </summary>
		[SerializeField]
		private int nodeIDToTriggerOnComplete = -1;
		
		public BrainEffect() {
			
		}
		
		public void EditorSetTimingMode(EffectTimingModes m) {
			timingMode = m;
		}
		
		public void EditorSetDelayTime(float t) {
			delayTime = t;
		}
		
		public void EditorSetContextIsSelf(bool c) {
			contextIsSelf = c;
		}
		
		public void EditorSetContextObject(UniqueObjectData u) {
			contextObject = u;
		}
		
		public void EditorSetClassName(string c) {
			className = c;
		}
		
		public void EditorSetFunctionName(string f) {
			functionToCall = f;
		}
		
		public void EditorSetNodeIDToTriggerOnComplete(int n) {
			nodeIDToTriggerOnComplete = n;
		}
		
		
        /// <summary>
        /// Allows us to copy the settings from an effect, including copies of its parameters
        /// </summary>
        public void CopySettingsFrom(BrainEffect effect) {
            timingMode = effect.TimingMode;
            delayTime = effect.DelayTime;
            contextIsSelf = effect.ContextIsSelf;
            // The context object is shared by reference, not duplicated.
            contextObject = effect.ContextObject;
            className = effect.ClassName;
            functionToCall = effect.FunctionToCall;            
            nodeIDToTriggerOnComplete = effect.nodeIDToTriggerOnComplete;
            
            // A fresh list, so the copy never shares its parameter list with the source effect.
            parameters = new List<BrainParameter>();
            for (int i =0; i < effect.Parameters.Count; i++) {
                BrainParameter p = new BrainParameter();
                p.EditorSetType(effect.Parameters[i].Type);
                p.EditorSetBoolData(effect.Parameters[i].BoolData);
                p.EditorSetFloatData(effect.Parameters[i].FloatData);
                p.EditorSetIntData(effect.Parameters[i].IntData);
                p.EditorSetObjectData(effect.Parameters[i].ObjectData);
                p.EditorSetStringData(effect.Parameters[i].StringData);
                p.EditorSetVector3Data(effect.Parameters[i].Vector3Data);
                p.EditorSetColorData(effect.Parameters[i].ColorData);
                // The cause group is deep-copied so two effects never share it. The object, curve
                // and array references are assigned as they are, so both effects hold the same
                // AnimationCurve and array instances.
                p.EditorSetCauseGroupData(effect.Parameters[i].CauseGroupData.Copy());
                p.EditorSetAnimationCurveData(effect.Parameters[i].AnimationCurveData);
                p.EditorSetArrayOfObjectsData(effect.Parameters[i].ArrayOfObjectsData);
               
                parameters.Add(p);
            }
        }
		
		/// <summary>
		/// CopySettingsFrom replaces every serialized field, so the copy starts from nothing the
		/// constructor set.
		/// </summary>
		public BrainEffect Copy() {
			BrainEffect copy = new BrainEffect();
            copy.CopySettingsFrom(this);
			return copy;
		}
		
		/// <summary>
		/// Returns an object array of all parameters, with the first object being the BrainEffectInstance the effect is running on, and the last ones being the parameter contents
		/// </summary>
		public object[] GetParameters(BrainEffectInstance statusController) {
			
			// The instance always goes first, so an effect function's first parameter takes it and
			// the parameters follow in list order. Example: parameters Int 3 and String "a" give {
			// statusController, 3, "a" }.
			List<object> allParams = new List<object>();
			allParams.Add(statusController);
			
			for (int i=0;i<parameters.Count;i++)
			{
				allParams.Add(parameters[i].GetValue());
			}
			
			// The length is always parameters.Count + 1, and an effect with no parameters yields
			// just { statusController }.
			return allParams.ToArray();
		}
		
		
		/// <summary>
		/// Stored by integer value; keep the order and append new modes.
		/// </summary>
		public enum EffectTimingModes {
			/// <summary>
			/// This effect is treated like normal, waiting for things that come before it and then is executed, holding up things that come after.
			/// </summary>
			Normal,
			/// <summary>
			/// This effect will wait for anything that comes before it, but it will not hold up the effects after it down the chain, so it might execute concurrently.
			/// </summary>
			AfterPrevious,
			/// <summary>
			/// This effect will immediately attempt to execute, but will not execute if it or its chain preceding it haven't been given the "go" for execution by the brain-send. 
			/// </summary>
			WithPrevious
		}
	}
}
