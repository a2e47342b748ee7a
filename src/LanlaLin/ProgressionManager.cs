/*
 * Persistent singleton that tracks which stage of a Resources-loaded progression list the game is
 * on and tells subscribers when that index changes. The index starts at -1 on load and is then set
 * from the saved stage name or by SetStage, which also writes the save when moving forward. The
 * stage-query helpers compare the current index against a stage's position in the list.
 */
using System;
using LanlaLin;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LanlaLin
{
	public class ProgressionManager : MonoBehaviour
	{
		/// <summary>
		/// Path under a Resources folder, loaded in InitInternal.
		/// </summary>
		public static string PROGRESSION_INFO_PATH = "Progression/GameProgression";
		public const string EDITORPREF_STAGE_NAME = "DefaultProgressionStageName";
		public const string EDITORPREF_ISFREEPLAY = "IsFreeplayMode";

		public const string EDITOR_OVERRIDE_FLAG_FILENAME = "Temp/EditorProgressionManagerOverride.dat";

		private bool hasLookedForOverride = false;
		private bool overridingWithStageSelection = false;

		private ProgressionListData progressionList;

		// Track our current index..
		private int currentProgressionIndex = -1;

		private bool isFreeplayMode;

		// Event for notifying others when we've switched..
		public event Action<int> OnProgressionIndexChanged;
		public event Action<bool> OnFreeplayModeStateChanged;

		#region Properties
		public ProgressionListData ProgressionList { get { return this.progressionList; } }
		public int CurrentProgressionIndex { get { return currentProgressionIndex; } }
		public bool IsFreeplayMode { get { return isFreeplayMode; } }
		#endregion Properties

		public void Init()
		{
		}

		/// <summary>
		/// Runs only from Awake on the instance that is kept; -1 means no stage has been chosen
		/// yet.
		/// </summary>
		private void InitInternal()
		{
			progressionList = Resources.Load<ProgressionListData>(PROGRESSION_INFO_PATH);

			currentProgressionIndex = -1;

			SetupBasedOnEditorSettings();
		}

		private void CheckForOverrideStatus()
		{
			overridingWithStageSelection = false;
		}

		private void SetupBasedOnEditorSettings()
		{
			CheckForOverrideStatus();
			if (!overridingWithStageSelection)
			{
				return;
			}

			IndexChangedEvent();
		}

		/// <summary>
		/// Null name leaves the index untouched, empty name starts at stage 0, and a name found in
		/// the list returns early; a name not in the list leaves the index unchanged and raises no
		/// event.
		/// </summary>
		public void UpdateCurrentStageBasedOnGameState()
		{
			string name = GlobalStorage.Instance.GameStateData.CurrentProgressionStageName;

			if (name != null)
			{
				if (name != string.Empty)
				{
					for (int i = 0; i < progressionList.ProgressionStages.Count; i++)
					{
						if (progressionList.ProgressionStages[i].name == name)
						{
							currentProgressionIndex = i;
							Debug.Log("ProgressionManager set its current index to " + i + " (" + name + ") based on the GameStateData");
							IndexChangedEvent();
							return;
						}
					}
				}
				else
				{
					Debug.Log("No ProgressionStage found in save file, or save file did not exist. Starting at beginning of game (stage 0).");
					currentProgressionIndex = 0;
					IndexChangedEvent();
				}
			}
			else
			{
				Debug.Log("ProgressionManager could not set its current index based on GameStateData because CurrentProgressionStageName was null.");
			}

			SetupBasedOnEditorSettings();
		}

		/// <summary>
		/// The index and event always change, but the save is written only when not moving
		/// backwards. Example: save at stage 3, SetStage(stage 1) gives 1 &lt; 3, so nothing is
		/// saved; an unknown saved name gives -1, so any listed stage is saved.
		/// </summary>
		public void SetStage(ProgressionStageData stage)
		{
			currentProgressionIndex = progressionList.ProgressionStages.IndexOf(stage);
			int indexOfStageInSave = GetIndexOfStageByName(GlobalStorage.Instance.GameStateData.CurrentProgressionStageName);

			if (currentProgressionIndex >= indexOfStageInSave)
			{
				Debug.Log("Moved from progressionStage " + indexOfStageInSave + " to " + currentProgressionIndex + ", saving...");
				GlobalStorage.Instance.GameStateData.SetCurrentProgressionStageName(stage.name);
				GameStateController.SaveState();
			}
			else
			{
				Debug.Log("Set to a progressionStage lower than the one in the save state, not saving.");
			}
			IndexChangedEvent();
		}

		/// <summary>
		/// Returns -1 when the list is not loaded or no stage has that name.
		/// </summary>
		private int GetIndexOfStageByName(string name)
		{
			if (progressionList != null)
			{
				for (int i = 0; i < progressionList.ProgressionStages.Count; i++)
				{
					if (progressionList.ProgressionStages[i].name == name)
					{
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// A stage not in the list gives i = -1, so these checks treat it as before stage 0.
		/// </summary>
		public bool IsAtOrPastStage(ProgressionStageData stage)
		{
			int i = progressionList.ProgressionStages.IndexOf(stage);
			return currentProgressionIndex >= i;
		}

		public bool IsAtStage(ProgressionStageData stage)
		{
			int i = progressionList.ProgressionStages.IndexOf(stage);
			return currentProgressionIndex == i;
		}

		public bool IsPastStage(ProgressionStageData stage)
		{
			int i = progressionList.ProgressionStages.IndexOf(stage);
			return currentProgressionIndex > i;
		}

		// Called when the state changed.. simple utility method..
		private void IndexChangedEvent()
		{
			// Checked because the event is null when nobody has subscribed.
			if (OnProgressionIndexChanged != null)
			{
				OnProgressionIndexChanged(currentProgressionIndex);
			}
		}

		#region UtilityMethods
		/// <summary>
		/// The first instance, or the one already cached by Instance, loads the list and survives
		/// scene loads; any later copy destroys its whole GameObject.
		/// </summary>
		private void Awake()
		{
			if (_instance == null || _instance == this)
			{
				_instance = this;
				InitInternal();
				DontDestroyOnLoad(gameObject);
			}
			else if (_instance != this)
			{
				Destroy(gameObject);
			}
		}
		#endregion UtilityMethods

		#region singleton
		private static ProgressionManager _instance;

		/// <summary>
		/// Used to get the global instance without instantiating it if it doesn't already exist
		/// </summary>
		/// <value>The no instantiate instance.</value>
		public static ProgressionManager no_instantiate_instance
		{
			// May return null before any ProgressionManager has woken.
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Used to get THE ProgressionManager
		/// </summary>
		/// <value>The ProgressionManager.</value>
		public static ProgressionManager Instance
		{
			// Finds an existing manager in the scene or creates one; AddComponent runs Awake at
			// once, so the new instance is initialised before it is returned.
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<ProgressionManager>();
					if (_instance == null) // still null??
					{
						_instance = new GameObject("_ProgressionManager").AddComponent<ProgressionManager>();
					}
				}
				return _instance;
			}
		}
		#endregion
	}
}
