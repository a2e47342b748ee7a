/*
 * Lets the player choose a portal destination with prev/next buttons and open it with the blast
 * shield lever. Awake builds a circular list of locations from the inspector array, and OnEnable
 * then caches the lever, the buttons, the label and the portal and hooks their events. The buttons
 * move targetPortalLocation around the ring and show it on the label. Locking the lever low
 * promotes that target to currentPortalLocation, activates its scene and aims the portal there.
 * Locking it high deactivates the scene again. Portal_OnTargetSet keeps both fields in step when
 * the portal is aimed from elsewhere.
 */
using LanlaLin;
using UnityEngine;

public partial class BlastShieldProfileController : MonoBehaviour
{
	private const string REVEAL_BUTTONS = "Reveal Buttons";
	private const string CONCEAL_BUTTONS = "Conceal Buttons";
	private const string UNKNOWN = "*NEW LOCATION*";

	[SerializeField]
	private UniqueObjectData garageEntrancePortalData;
	[SerializeField]
	private UniqueObjectData blastShieldLeverData;

	private GrabbableSlider blastShieldLever;
	private MaterializeEffect blastShieldLeverButtonMaterializer;
	private bool buttonsAreRevealed;

	[SerializeField]
	private BlastShieldSystemController blastShieldSystem;

	private TMPro.TextMeshPro portalLocationLabel;

	[SerializeField]
	[Tooltip("Do not change this after hitting play. It won't do anything. Use the AddNewPortalLocation function if you want to modify at runtime what portals are available.")]
	private PortalLocation[] initialAllowedPortalLocations;

	/// <summary>
	/// One entry per target portal. Removing a location only sets canUseThisLocation to false, so
	/// entries are never taken out of this map or out of the ring.
	/// </summary>
	private System.Collections.Generic.Dictionary<UniqueObjectData, PortalLocation> portalLocationList = new System.Collections.Generic.Dictionary<UniqueObjectData, PortalLocation>();
	private PushableButton prevButton;
	private PushableButton nextButton;
	[SerializeField]
	private AudioClip errorSoundClip;

	/// <summary>
	/// These two are the ends of the ring; AddNewPortalLocation appends each new node after
	/// lastPortalLocation.
	/// </summary>
	private PortalLocation lastPortalLocation;
	private PortalLocation firstPortalLocation;
	/// <summary>
	/// currentPortalLocation is the place the lever last opened or the portal was found aimed at.
	/// targetPortalLocation is the one shown on the label, and it becomes current on the next low
	/// lock.
	/// </summary>
	private PortalLocation currentPortalLocation;
	private PortalLocation targetPortalLocation;
	private SwirlyPortalEntranceController portal;

	public bool canChangePortalLocation = true;

	public UniqueObjectData TargetPortalLocationData
	{
		// Null until some location has been added, or after every location has been removed.
		get { return (targetPortalLocation != null ? targetPortalLocation.targetPortalData : null); }
	}

	#region Unity Methods

	private void Awake()
	{
		// The first location shows on the label, so the label is looked up before the ring is built.
		portalLocationLabel = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<BlastShieldLeverReference>(blastShieldLeverData).LocationLabel;
		// The first entry becomes the target and sets the label. A repeated portal in the array
		// only renames the earlier entry. The materializer is not assigned yet, so
		// HandleButtonVisibility changes nothing here.
		for (int a = 0; a < initialAllowedPortalLocations.Length; ++a)
		{
			AddNewPortalLocation(initialAllowedPortalLocations[a]);
		}

		if (blastShieldSystem == null)
		{
			blastShieldSystem = GetComponent<BlastShieldSystemController>();
		}

		if (blastShieldSystem == null)
		{
			Debug.LogWarning("Blast Shield System Controller is null. This will probably cause errors, so fix it.", this);
		}
	}

	private void OnEnable()
	{
		BlastShieldLeverReference blastShieldLeverReference = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<BlastShieldLeverReference>(blastShieldLeverData);

		blastShieldLever = blastShieldLeverReference.Lever;
		prevButton = blastShieldLeverReference.ButtonPrev;
		nextButton = blastShieldLeverReference.ButtonNext;
		portalLocationLabel = blastShieldLeverReference.LocationLabel;
		blastShieldLeverButtonMaterializer = blastShieldLeverReference.ButtonMaterializer;

		// With one location or none there is nothing to step through. HandleButtonVisibility
		// reveals the buttons once a second usable location is added.
		if (portalLocationList.Count < 2)
		{
			prevButton.gameObject.SetActive(false);
			nextButton.gameObject.SetActive(false);
		}

		portal = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(garageEntrancePortalData);
		// Both events go to the same handler, so the label and the current location are synced
		// even when the portal's target did not change.
		portal.OnTargetSet += Portal_OnTargetSet;
		portal.OnTargetSetNotChanged += Portal_OnTargetSet;

		blastShieldLever.OnLowerLocked += BlastShieldLever_OnLowerLocked;
		blastShieldLever.OnUpperLocked += BlastShieldLever_OnUpperLocked;

		prevButton.OnButtonPushed += PrevButton_OnButtonPushed;
		nextButton.OnButtonPushed += NextButton_OnButtonPushed;
	}

	private void OnDisable()
	{
		portal.OnTargetSet -= Portal_OnTargetSet;
		portal.OnTargetSetNotChanged -= Portal_OnTargetSet;
		blastShieldLever.OnLowerLocked -= BlastShieldLever_OnLowerLocked;
		blastShieldLever.OnUpperLocked -= BlastShieldLever_OnUpperLocked;
		prevButton.OnButtonPushed -= PrevButton_OnButtonPushed;
		nextButton.OnButtonPushed -= NextButton_OnButtonPushed;
	}

	#endregion Unity Methods

	#region Blast Shield Lever Callbacks

	private void BlastShieldLever_OnLowerLocked(GrabbableSlider slider, bool isInitial)
	{
		// A lock reported as initial does not activate any scene.
		if (isInitial)
		{
			return;
		}

		if (targetPortalLocation != null)
		{
			currentPortalLocation = targetPortalLocation;
		}

		// If no target was ever chosen, the last current location is reused.
		if (currentPortalLocation != null)
		{
			if (currentPortalLocation.sceneName == null || currentPortalLocation.sceneName == string.Empty)
			{
				if (currentPortalLocation.targetPortalData != null)
				{
					Debug.LogError("CurrentPortalLocation had an empty sceneName! (" + currentPortalLocation.targetPortalData.UniqueName + ")");
				}
				else
				{
					Debug.LogError("CurrentPortalLocation had an empty sceneName! (null targetPortalData as well)");
				}
				return;
			}

			// A missing scene system or scene controller returns silently and leaves the shield as
			// it is.
			if (GlobalStorage.no_instantiate_instance == null || GlobalStorage.no_instantiate_instance.MultiSceneController == null)
			{
				return;
			}

			LanlaLin.SceneManagement.SceneController locSceneController = GlobalStorage.no_instantiate_instance.MultiSceneController.GetSceneController(currentPortalLocation.sceneName);

			if (locSceneController == null)
			{
				return;
			}

			// While the scene is still shutting down, the controller waits.
			// ActivateSceneOnCompletedDeactivation then restarts activation and chains the portal
			// targeting.
			if (locSceneController.IsDelayedDeactivationInProgress)
			{
				locSceneController.OnDeactivationComplete += ActivateSceneOnCompletedDeactivation;
			}
			else if (locSceneController.IsActivated == false)
			{
				if (locSceneController.IsDelayedActivationInProgress == false)
				{
					locSceneController.BeginDelayedActivation();
				}
				// Drops a deactivate request left by an earlier raise during this activation, so
				// the scene stays on and the portal is aimed once activation completes.
				locSceneController.OnActivationComplete -= DeactivateSceneOnCompletedActivation;
				locSceneController.OnActivationComplete += SetPortalTargetOnCompletedActivation;
			}
			else
			{
				// The scene is already live, so the portal is aimed at once.
				portal.SetTarget(targetPortalLocation.targetPortalData);
			}

			blastShieldSystem.Reconfigure(BlastShieldSystemConfiguration.RaisedBack);
			WorldEventsManager.Instance.EventOccurredSingleItem(blastShieldSystem.BlastShieldWorldItem.Data, "ACTIVATED");
		}
		else
		{
			// No location is known, so the lever is sent back to its upper end (normalized 1.0
			// over 0.25 s).
			blastShieldLever.TweenToNormalizedAxisValue(1.0f, 0.25f, 0.0f, GoEaseType.QuadInOut, false);
		}
	}

	private void BlastShieldLever_OnUpperLocked(GrabbableSlider slider, bool isInitial)
	{
		if (isInitial == false)
		{
			if (currentPortalLocation != null)
			{
				if (currentPortalLocation.sceneName == null || currentPortalLocation.sceneName == string.Empty)
				{
					if (currentPortalLocation.targetPortalData != null)
					{
						Debug.LogError("CurrentPortalLocation had an empty sceneName! (" + currentPortalLocation.targetPortalData.UniqueName + ")");
					}
					else
					{
						Debug.LogError("CurrentPortalLocation had an empty sceneName! (null targetPortalData as well)");
					}
					return;
				}

				if (GlobalStorage.no_instantiate_instance == null || GlobalStorage.no_instantiate_instance.MultiSceneController == null)
				{
					return;
				}

				LanlaLin.SceneManagement.SceneController locSceneController = GlobalStorage.no_instantiate_instance.MultiSceneController.GetSceneController(currentPortalLocation.sceneName);

				if (locSceneController == null)
				{
					return;
				}

				// Cancels the reactivation queued by a low lock, so the running deactivation
				// finishes and the scene stays off.
				if (locSceneController.IsDelayedDeactivationInProgress)
				{
					locSceneController.OnDeactivationComplete -= ActivateSceneOnCompletedDeactivation;
				}
				else if (locSceneController.IsActivated == false)
				{
					// If activation is still running, the queued portal targeting is swapped for a
					// deactivation that runs once activation completes.
					if (locSceneController.IsDelayedActivationInProgress)
					{
						locSceneController.OnActivationComplete -= SetPortalTargetOnCompletedActivation;
						locSceneController.OnActivationComplete += DeactivateSceneOnCompletedActivation;
					}
				}
				else
				{
					if (locSceneController.IsDelayedDeactivationInProgress == false)
					{
						locSceneController.BeginDelayedDeactivation();
					}
				}

				blastShieldSystem.Reconfigure(BlastShieldSystemConfiguration.Lowered);
			}
		}
	}

	/// <summary>
	/// Each completion handler unsubscribes itself first, so it runs once for each subscription.
	/// </summary>
	private void ActivateSceneOnCompletedDeactivation(LanlaLin.SceneManagement.SceneController sceneController)
	{
		sceneController.OnDeactivationComplete -= ActivateSceneOnCompletedDeactivation;
		sceneController.BeginDelayedActivation();
		sceneController.OnActivationComplete += SetPortalTargetOnCompletedActivation;
	}

	private void SetPortalTargetOnCompletedActivation(LanlaLin.SceneManagement.SceneController sceneController)
	{
		sceneController.OnActivationComplete -= SetPortalTargetOnCompletedActivation;
		portal.SetTarget(targetPortalLocation.targetPortalData);
	}

	private void DeactivateSceneOnCompletedActivation(LanlaLin.SceneManagement.SceneController sceneController)
	{
		sceneController.OnActivationComplete -= DeactivateSceneOnCompletedActivation;
		sceneController.BeginDelayedDeactivation();
	}

	#endregion Blast Shield Lever Callbacks

	#region Portal Location Buttons

	/// <summary>
	/// Runs whenever the portal's target is set, including by SetTarget calls from this class. In
	/// that case the target's location is usually already current, and only the label target is
	/// synced.
	/// </summary>
	private void Portal_OnTargetSet(LanlaLin.Portals.PortalEntranceController portalEntrance)
	{
		if (portalEntrance.Target != null)
		{
			UniqueObjectData portalData = portalEntrance.Target.UniqueObjectData;
			PortalLocation locationForPortal;
			portalLocationList.TryGetValue(portalData, out locationForPortal);

			if (currentPortalLocation != locationForPortal)
			{
				// if it's not defined, add it
				if (locationForPortal == null)
				{
					string sceneName = portalEntrance.Target.GetSceneController().SceneName;

					if (sceneName == null || sceneName == string.Empty)
					{
						Debug.LogError("portalEntrance.Target sceneController is empty! (" + portalEntrance.gameObject.name + ", " + portalEntrance.Target.name + ")");
					}
					locationForPortal = new PortalLocation(portalData, UNKNOWN, sceneName);
					AddNewPortalLocation(locationForPortal);
				}

				// The scene of the previous location is shut down, or set to shut down once its
				// activation completes. Returning early here leaves currentPortalLocation
				// unchanged.
				if (currentPortalLocation != null)
				{
					if (GlobalStorage.no_instantiate_instance == null || GlobalStorage.no_instantiate_instance.MultiSceneController == null)
					{
						return;
					}

					LanlaLin.SceneManagement.SceneController locationSceneController = GlobalStorage.no_instantiate_instance.MultiSceneController.GetSceneController(currentPortalLocation.sceneName);

					if (locationSceneController != null && locationSceneController.IsActivated)
					{
						if (locationSceneController.IsDelayedActivationInProgress)
						{
							locationSceneController.OnActivationComplete -= SetPortalTargetOnCompletedActivation;
							locationSceneController.OnActivationComplete += DeactivateSceneOnCompletedActivation;
						}
						else if (locationSceneController.IsDelayedDeactivationInProgress == false)
						{
							locationSceneController.BeginDelayedDeactivation();
						}
					}
				}

				portalLocationList.TryGetValue(portalData, out currentPortalLocation);
			}

			if (targetPortalLocation != currentPortalLocation)
			{
				SetTargetPortalLocation(currentPortalLocation);
			}
		}
	}

	/// <summary>
	/// Appends to the ring, for example A, then B, then C gives A→B→C→A and C.prev = B. The first
	/// node added links to itself. Returns true only for a new portal.
	/// </summary>
	private bool AddNewPortalLocation(PortalLocation portalLocation)
	{
		if (portalLocationList.ContainsKey(portalLocation.targetPortalData) == false)
		{
			if (firstPortalLocation == null)
			{
				firstPortalLocation = portalLocation;
				lastPortalLocation = portalLocation;
			}

			portalLocation.SetPrev(lastPortalLocation);
			portalLocation.SetNext(firstPortalLocation);

			firstPortalLocation.SetPrev(portalLocation);

			lastPortalLocation.SetNext(portalLocation);

			portalLocationList.Add(portalLocation.targetPortalData, portalLocation);

			lastPortalLocation = portalLocation;

			if (portalLocationList.Count == 1)
			{
				SetTargetPortalLocation(portalLocation);
			}

			HandleButtonVisibility();

			return true;
		}

		// A known portal gets the new display name and is made usable again. Its scene name and
		// ring position are kept, and the label is refreshed only if it is the current location.
		PortalLocation existingLocation = portalLocationList[portalLocation.targetPortalData];

		existingLocation.displayName = portalLocation.displayName;
		existingLocation.canUseThisLocation = true;

		if (currentPortalLocation == existingLocation)
		{
			portalLocationLabel.SetText(portalLocation.displayName);
		}

		return false;
	}

	public bool AddNewPortalLocation(UniqueObjectData targetPortalData, string displayName, string sceneName)
	{
		// The scene name is checked before the portal data, so a call missing both logs only the
		// scene error.
		if (string.IsNullOrEmpty(displayName))
		{
			displayName = UNKNOWN;
		}

		if (sceneName == null || sceneName == string.Empty)
		{
			Debug.LogError("Attempted to add a new portal location without a scene name. Command aborted. New portal location not added.", targetPortalData);
			return false;
		}

		if (targetPortalData == null)
		{
			Debug.LogError("Attempted to add a new portal location without UniqueObjectData for the target portal. Command aborted. New portal location not added.");
			return false;
		}

		PortalLocation newLocation = new PortalLocation(targetPortalData, displayName, sceneName);

		return AddNewPortalLocation(newLocation);
	}

	/// <summary>
	/// Marks the location unusable but keeps it in the ring. If it was the target or current
	/// location, the lever is forced up, the location's scene is deactivated, and the target moves
	/// to the next usable location.
	/// </summary>
	public void RemoveAvailablePortalLocation(UniqueObjectData targetPortalData)
	{
		if (targetPortalData == null)
		{
			return;
		}

		PortalLocation removedLocation;
		portalLocationList.TryGetValue(targetPortalData, out removedLocation);

		if (removedLocation == null)
		{
			return;
		}

		removedLocation.canUseThisLocation = false;

		// An empty, non-null scene name still passes here and is logged below.
		if (removedLocation.sceneName != null)
		{
			if (targetPortalLocation == removedLocation || currentPortalLocation == removedLocation)
			{
				if (blastShieldLever.IsLowerLocked || blastShieldLever.IsLowerSoftLocked)
				{
					blastShieldLever.LockUpper();
				}

				if (removedLocation.sceneName != null && removedLocation.sceneName != string.Empty)
				{
					if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.MultiSceneController != null)
					{
						LanlaLin.SceneManagement.SceneController kenjiSceneController = GlobalStorage.no_instantiate_instance.MultiSceneController.GetSceneController(removedLocation.sceneName);

						if (kenjiSceneController != null && kenjiSceneController.IsActivated && kenjiSceneController.IsDelayedDeactivationInProgress == false)
						{
							kenjiSceneController.BeginDelayedDeactivation();
						}
					}
				}
				else if(removedLocation.targetPortalData != null)
				{
					Debug.LogError("loc.sceneName was empty or null! (" + removedLocation.targetPortalData.UniqueName + ")", gameObject);
				}
				else
				{
					Debug.LogError("loc.sceneName was empty or null! (null targetPortalData)", gameObject);
				}

				// Walks forward past unusable nodes. Reaching the removed node again means no
				// usable location is left, so the label, both fields and the portal target are
				// cleared. currentPortalLocation is otherwise left unchanged.
				PortalLocation otherLocation = removedLocation.GetNext();
				while (otherLocation.sceneName == null || otherLocation.canUseThisLocation == false)
				{
					if (otherLocation == removedLocation)
					{
						targetPortalLocation = null;
						currentPortalLocation = null;
						portalLocationLabel.SetText(string.Empty);
						portal.SetTarget((LanlaLin.Portals.PortalEntranceController)null);
						return;
					}
					otherLocation = otherLocation.GetNext();
				}

				targetPortalLocation = otherLocation;
				portalLocationLabel.SetText(targetPortalLocation.displayName);
			}
		}
	}

	/// <summary>
	/// Counts the usable locations. The buttons materialize when the count is exactly 2 and they
	/// are hidden, and they disappear without an effect when the count drops below 2. A count of 3
	/// with the buttons hidden changes nothing. Nothing happens before OnEnable sets the
	/// materializer.
	/// </summary>
	private void HandleButtonVisibility()
	{
		if (portalLocationList.Count > 1)
		{
			if (blastShieldLeverButtonMaterializer != null)
			{
				int availablePortals = 0;

				foreach (System.Collections.Generic.KeyValuePair<UniqueObjectData, PortalLocation> portal in portalLocationList)
				{
					if (portal.Value.canUseThisLocation)
					{
						availablePortals += 1;
					}
				}

				if (buttonsAreRevealed == false && availablePortals == 2)
				{
					prevButton.gameObject.SetActive(true);
					nextButton.gameObject.SetActive(true);
					blastShieldLeverButtonMaterializer.MaterializeItem(prevButton.gameObject);
					blastShieldLeverButtonMaterializer.MaterializeItem(nextButton.gameObject);
					buttonsAreRevealed = true;
				}
				else if (buttonsAreRevealed == true && availablePortals < 2)
				{
					prevButton.gameObject.SetActive(false);
					nextButton.gameObject.SetActive(false);
					buttonsAreRevealed = false;
				}
			}
		}
	}

	private void PrevButton_OnButtonPushed(PushableButton button)
	{
		LocationChangeButtonPushed(button, false);
	}

	private void NextButton_OnButtonPushed(PushableButton button)
	{
		LocationChangeButtonPushed(button, true);
	}

	private void LocationChangeButtonPushed(PushableButton button, bool forward)
	{
		// Without a target, stepping starts from the current location.
		targetPortalLocation = (targetPortalLocation != null ? targetPortalLocation : currentPortalLocation);
		if (canChangePortalLocation && targetPortalLocation != null)
		{
			PortalLocation loc = targetPortalLocation;
			// Skips unusable nodes in the pushed direction. For example, with ring A→B→C, target A
			// and B unusable, forward lands on C. Wrapping back to the start returns with no
			// change and no error sound.
			do
			{
				loc = forward ? loc.GetNext() : loc.GetPrev();
				if (loc == targetPortalLocation)
				{
					return;
				}
			}
			while (loc == targetPortalLocation || (loc.sceneName == null || loc.canUseThisLocation == false));

			// Switching locations releases the lever, sends it to the upper end and lowers the
			// shield before the new target is set.
			if (blastShieldLever.Grabbable.IsCurrInHand)
			{
				blastShieldLever.Grabbable.CurrInteractableHand.TryRelease(true, true);
			}
			if (!blastShieldLever.IsUpperLocked)
			{
				blastShieldLever.TweenToNormalizedAxisValue(1.0f, 0.25f, 0.0f, GoEaseType.QuadInOut, false);
			}
			blastShieldSystem.Reconfigure(BlastShieldSystemConfiguration.Lowered);

			SetTargetPortalLocation(loc);
		}
		else
		{
			// The error sound plays only when changing is disabled or no location exists.
			LanlaLin.Audio.AudioManager.Instance.Play(errorSoundClip, button.transform, 1.0f, 1.0f);
		}
	}

	/// <summary>
	/// loc must be non-null, because its display name is read straight away.
	/// </summary>
	private void SetTargetPortalLocation(PortalLocation loc)
	{
		targetPortalLocation = loc;
		portalLocationLabel.SetText(targetPortalLocation.displayName);
	}

	#endregion
}
