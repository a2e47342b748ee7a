/*
 * Stores one value set in the inspector, held in the slot picked by type. GetValue returns only
 * the slot that matches type, boxed as object, and BrainEffect.GetParameters adds these values, in
 * order, after the effect instance when it builds an effect's argument list. Int and Enum share
 * intData, and the three array kinds share arrayOfObjectsData. The other slots keep whatever they
 * held before, because nothing clears them when type changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Brain {

	/// <summary>
	/// A holder for parameters so you can specify things in the brain inspector, instead of code.
	/// </summary>
    [Serializable]
	public class BrainParameter  {
		
		/// <summary>
		/// The kind of data this parameter holds
		/// </summary>
		public ObjectContainerTypes Type { get { return type; } }
		
		/// <summary>
		/// IntData is read for both the Int and the Enum types.
		/// </summary>
		public int IntData { get { return intData; } }
		public float FloatData { get { return floatData; } }
		public string StringData { get { return stringData; } }
		public bool BoolData { get { return boolData; } }
		public Vector3 Vector3Data { get { return vector3Data; } }
		public UnityEngine.Object ObjectData { get { return objectData; } }
		/// <summary>
		/// Holds an AudioClip[], UniqueObjectData[] or GameObject[], depending on type, exposed as
		/// a base Object array.
		/// </summary>
		public UnityEngine.Object[] ArrayOfObjectsData { get { return arrayOfObjectsData; } }
		public Color ColorData { get { return colorData; } }
		/// <summary>
		/// BrainEffect.CopySettingsFrom copies this group deeply through Copy, while the other
		/// reference slots are shared with the source.
		/// </summary>
		public BrainCauseGroup CauseGroupData { get { return causeGroupData; } }
		public AnimationCurve AnimationCurveData { get { return animationCurveData; } }
		
		[SerializeField]
		private ObjectContainerTypes type = ObjectContainerTypes.Int;
		
		[SerializeField]
		private int intData;
		
		[SerializeField]
		private float floatData;
		
		[SerializeField]
		private string stringData;
		
		[SerializeField]
		private bool boolData;
		
		[SerializeField]
		private Vector3 vector3Data;
		
		[SerializeField]		
		private UnityEngine.Object objectData;
		
		[SerializeField]		
		private UnityEngine.Object[] arrayOfObjectsData;
		
		[SerializeField]		
		private Color colorData;
		
		[SerializeField]
		private BrainCauseGroup causeGroupData;
		
		[SerializeField]
		private AnimationCurve animationCurveData;
		
		public BrainParameter() {
			
		}


        /// <summary>
        /// Reads type, so it resets only the slot for whichever type was last set; for example,
        /// Color becomes white and ArrayOfGameObjects becomes an empty GameObject array.
        /// </summary>
        public void AssignDefaultValueBasedOnType()
        {
            if (type == ObjectContainerTypes.Bool)
            {
                boolData = false;
            }
            else if (type == ObjectContainerTypes.Float)
            {
                floatData = 0.0f;
            }
            else if (type == ObjectContainerTypes.Int)
            {
                intData = 0;
            }
            else if (type == ObjectContainerTypes.String)
            {
                stringData = string.Empty;
            }
            else if (type == ObjectContainerTypes.Vector3)
            {
                vector3Data = Vector3.zero;
            }
            else if (type == ObjectContainerTypes.Object)
            {
                objectData = null;
            }
            else if (type == ObjectContainerTypes.Enum)
            {
                intData = 0;
            }
            else if (type == ObjectContainerTypes.Color)
            {
                colorData = Color.white;
            }
            else if (type == ObjectContainerTypes.CauseGroup)
            {
                causeGroupData = new BrainCauseGroup();
            }
            else if (type == ObjectContainerTypes.AnimationCurve)
            {
                animationCurveData = new AnimationCurve();
            }
            else if (type == ObjectContainerTypes.ArrayOfAudioClips)
            {
                // The array really has AudioClip as its element type, although the field is
                // declared as UnityEngine.Object[].
                arrayOfObjectsData = new AudioClip[0];
            }
            else if (type == ObjectContainerTypes.ArrayOfUniqueObjectDatas)
            {
                arrayOfObjectsData = new UniqueObjectData[0];
            }
            else if (type == ObjectContainerTypes.ArrayOfGameObjects)
            {
                arrayOfObjectsData = new GameObject[0];
            }
        }
		
        #region "editor setters"
		public void EditorSetType(ObjectContainerTypes t) {
			type = t;
		}
		
		public void EditorSetIntData(int i) {
			intData = i;
		}
		
		public void EditorSetFloatData(float f) {
			floatData = f;
		}
		
		public void EditorSetStringData(string s) {
			stringData = s;
		}
		
		public void EditorSetBoolData(bool b) {
			boolData = b;
		}
		
		public void EditorSetVector3Data(Vector3 v) {
			vector3Data = v;
		}
		
		public void EditorSetObjectData(UnityEngine.Object o) {
			objectData = o;
		}
		
		public void EditorSetArrayOfObjectsData(UnityEngine.Object[] o) {
			arrayOfObjectsData = o;
		}
		
		public void EditorSetColorData(Color c) {
			colorData = c;
		}
		
		public void EditorSetCauseGroupData(BrainCauseGroup c) {
			causeGroupData = c;
		}
		
		public void EditorSetAnimationCurveData(AnimationCurve c) {
			animationCurveData = c;
		}
        #endregion

        /// <summary>
        /// Gets the parameter data with the type appropriately cast.
        /// Used in the runtime during effect callbacks
        /// </summary>
        public object GetValue() {
			// The checks are independent and the first match returns, so their order does not
			// change the result.
			if (type == ObjectContainerTypes.Bool) {
				return boolData;
			}
			
			if (type == ObjectContainerTypes.Int) {
				return intData;
			}
			
			if (type == ObjectContainerTypes.Float) {
				return floatData;
			}
			
			if (type == ObjectContainerTypes.String) {
				return stringData;
			}
			
			if (type == ObjectContainerTypes.Object) {
				return objectData;
			}
			
			if (type == ObjectContainerTypes.Vector3) {
				return vector3Data;
			}
			
			// Enum gives back the raw stored int, with no conversion to any enum type.
			if (type == ObjectContainerTypes.Enum) {
				return intData;
			}
			
			if (type == ObjectContainerTypes.Color) {
				return colorData;
			}
			
			// This returns the stored group itself, not a copy, so changes made by the caller
			// reach this parameter.
			if (type == ObjectContainerTypes.CauseGroup) {
				return causeGroupData;
			}
			
			if (type == ObjectContainerTypes.AnimationCurve) {
				return animationCurveData;
			}
			
			// Each element is cast into a new AudioClip[], so the effect method gets a typed array
			// and not Object[]. An element of another type throws InvalidCastException, and a null
			// field throws when Length is read.
			if (type == ObjectContainerTypes.ArrayOfAudioClips) {
				
				List<AudioClip> list = new List<AudioClip>();
				
				for (int i=0;i<arrayOfObjectsData.Length;i++)
				{
					list.Add((AudioClip)arrayOfObjectsData[i]);
				}
				return list.ToArray();
			}
			
			if (type == ObjectContainerTypes.ArrayOfUniqueObjectDatas) {
				
				List<UniqueObjectData> list = new List<UniqueObjectData>();
				
				for (int i=0;i<arrayOfObjectsData.Length;i++)
				{
					list.Add((UniqueObjectData)arrayOfObjectsData[i]);
				}
				return list.ToArray();
			}
			
			
			if (type == ObjectContainerTypes.ArrayOfGameObjects) {
				
				List<GameObject> list = new List<GameObject>();
				
				for (int i=0;i<arrayOfObjectsData.Length;i++)
				{
					list.Add((GameObject)arrayOfObjectsData[i]);
				}
				return list.ToArray();
			}
			
			// Every listed type returns earlier, so this is reached only for a value outside the
			// enum, such as an integer cast to it.
			return null;

		}
		
		/// <summary>
		/// Unity serializes these as integers, so members must only be added at the end; inserting
		/// one earlier would change the meaning of saved parameters.
		/// </summary>
		public enum ObjectContainerTypes {
			Int,
			Float,
			String,
			Bool,
			Object,
			Vector3,
			Enum,
			Color,
			CauseGroup,
			AnimationCurve,
			ArrayOfAudioClips,
			ArrayOfUniqueObjectDatas,
            ArrayOfGameObjects
		}
    }
}
