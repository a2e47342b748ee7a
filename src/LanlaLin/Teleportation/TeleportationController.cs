/*
 * Handles player teleportation between TeleportZone objects, which register and unregister
 * themselves here. While a hand's trackpad is held, the controller raycasts from that hand, or
 * from the head when gaze is on, to select a target zone. Releasing after a minimum hold teleports
 * there. A teleport runs as a coroutine: it optionally plays a sound and fades the screen, raises
 * OnWillTeleport, moves both hand origins and then the head origin, and raises OnTeleport. Every
 * frame, origins follow zones that can move, and playspace offset, rotation or scale changes
 * re-snap all three origins. A single instance survives scene loads through GlobalStorage.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using LanlaLin.Audio;

namespace LanlaLin.Teleportation
{
	public class TeleportationController : MonoBehaviour
	{
		/// <summary>
		/// Raised by TeleportHead after the current zone changes, with the new zone and the
		/// previous one, which is null when there was none.
		/// </summary>
		public event TeleportEventHandler OnTeleport;
		/// <summary>
		/// Raised inside the teleport coroutine after any fade-out and before any origin moves,
		/// with the target and the zone being left.
		/// </summary>
		public event TeleportEventHandler OnWillTeleport;
		/// <summary>
		/// Total blink time. Half is awaited as a fade-out before moving and half is a fade-in, so
		/// 0.2 gives 0.1 s each.
		/// </summary>
		public const float BLINK_DURATION = 0.2f;
		/// <summary>
		/// Raycast reach, in world units, for trackpad seeking.
		/// </summary>
		public const float MAX_SEEK_DISTANCE = 10.0f;
		/// <summary>
		/// Minimum trackpad hold before a release teleports. A 0.2 s tap only clears the selection.
		/// </summary>
		public const float TELEPORT_BUTTON_DELAY_SEC = 0.3f;
		
		[SerializeField]
		private bool useGaze;
		[SerializeField]
		private UniqueObjectData[] initialZoneDatas;
		
		[SerializeField]
		private AudioClip teleportClip;
		[SerializeField]
		private AudioSourceHelper teleportLorvevelAudioSource;
		
		/// <summary>
		/// Trackpad state from the previous LateUpdate, compared with this frame's to find press
		/// and release edges.
		/// </summary>
		private bool isSeeking;
		/// <summary>
		/// Hand that last pressed the trackpad. It is kept after release, so it stays non-null once
		/// any hand has pressed.
		/// </summary>
		private InteractionHandController seekingController;
		private LayerMask layerMask;
		private Transform headTransform;
		/// <summary>
		/// Zone selected during the current seek, or null. It is cleared on every release.
		/// </summary>
		private TeleportZone targetZone;
		private TeleportZone currentZone;
		/// <summary>
		/// Seconds the trackpad has been held. It is reset to 0 on any frame it is not pressed.
		/// </summary>
		private float teleportButtonTime = 0.0f;
		private List<TeleportZone> zones = new List<TeleportZone>();
		/// <summary>
		/// Zone each hand origin follows, indexed 0 and 1 like Hands. It can differ from
		/// currentZone, since TeleportHand and TeleportHead set them separately.
		/// </summary>
		private TeleportZone[] currentHandZones = new TeleportZone[2];

		private Coroutine teleportCoroutine;
		/// <summary>
		/// When false, trackpad presses are ignored and Teleport only runs when forced. Each scene
		/// load sets it back to true.
		/// </summary>
		public bool CanTeleport = true;

		public TeleportZone CurrentZone {
			get {
				return currentZone;
			}
		}
		
		/// <summary>
		/// Returns the array itself, so changes by callers affect what LateUpdate follows.
		/// </summary>
		public TeleportZone[] CurrentHandZones {
			get {
				return currentHandZones;
			}
		}
		
		/// <summary>
		/// True while a non-ninja teleport coroutine is running. It stays true until that coroutine
		/// ends or CancelTeleport stops it.
		/// </summary>
		public bool IsTeleporting {
			get {
				return teleportCoroutine != null;
			}
		}
		
		/// <summary>
		/// Returns the registration list itself, not a copy.
		/// </summary>
		public List<TeleportZone> Zones {
			get {
                return zones;
            }
        }
		
		private void Awake()
		{
            // The first controller becomes the global one and is moved to the scene root, because
            // DontDestroyOnLoad only works on root objects. Any later controller destroys its
            // GameObject and skips the setup below.
            if (GlobalStorage.Instance.TeleportationController == null)
			{
				GlobalStorage.Instance.SetTeleportationController(this);
				transform.SetParent(null, false);
				DontDestroyOnLoad(this);
			}
			else
			{
				Destroy(gameObject);
				return;
			}
			layerMask = 256;
			// Cached head transform, used for gaze seeking and to place target markers.
			headTransform = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform;
		}

        private void Start()
        {
            // Scene loads re-enable teleporting. Any playspace offset, rotation or scale change
            // re-snaps the head and both hand origins.
            GlobalStorage.no_instantiate_instance.MultiSceneController.OnSceneLoaded += MultiSceneController_OnSceneLoaded;
            LanlaLinStorage.no_instantiate_instance.OnPlayspacePositionalOffsetChanged += OnPlayspacePositionalOffsetChanged;
            LanlaLinStorage.no_instantiate_instance.OnPlayspaceRotationalOffsetChanged += OnPlayspaceRotationalOffsetChanged;
            LanlaLinStorage.no_instantiate_instance.OnPlayspaceScalarChanged += OnPlayspaceScalarChanged;
        }
		
		/// <summary>
		/// Clears the current flag on the old zone before setting it on the new one. Passing null
		/// only clears it.
		/// </summary>
		private void SetCurrentZone(TeleportZone zone)
		{
			if (currentZone != null)
			{
				currentZone.SetCurrent(false);
			}
			currentZone = zone;
			if (currentZone != null)
			{
				currentZone.SetCurrent(true);
			}
		}
		
		public void RegisterTeleportZone(TeleportZone zone)
		{
			// Registering a zone twice does nothing.
			if (!zones.Contains(zone))
			{
				zones.Add(zone);
				// Only the first matching zone wins, because the teleport sets currentZone
				// synchronously. It is a forced ninja teleport with no events or audio, so it runs
				// even when CanTeleport is false or another teleport is in progress.
				if (currentZone == null && initialZoneDatas.Contains(zone.UniqueObjectData))
				{
					GlobalStorage.no_instantiate_instance.RenderSliceManager.Reset();
					Teleport(zone, true, false, false, true);
				}
			}
		}
		
		public void UnregisterTeleportZone(TeleportZone zone)
		{
			// Drops the zone and every head or hand reference to it, so LateUpdate stops following
			// it. The origins stay where they were.
			if (zones.Contains(zone))
			{
				zones.Remove(zone);
				if (zone == currentZone)
				{
					SetCurrentZone(null);
				}
				for (int i = 0; i < currentHandZones.Length; i++)
				{
					if (zone == currentHandZones[i])
					{
						currentHandZones[i] = null;
					}
				}
			}
		}
		
		private void Update()
		{
			// Retries the sky view every frame while the current zone still reports that it needs
			// it.
			if (currentZone != null && currentZone.NeedsToActivateSkyView)
			{
				currentZone.TrySetSkyView();
			}
		}
		
		private void LateUpdate()
		{
			// Only the first hand found pressing counts, and it becomes the seeking hand.
			List<HandController> hands = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands;
			bool trackPadPressed = false;
			for (int i = 0; i < hands.Count; i++)
			{
				if (hands[i].InteractionHandController.IsTrackPadButton())
				{
					trackPadPressed = true;
					seekingController = hands[i].InteractionHandController;
					break;
				}
			}

			// Blocking mid-seek makes this frame look like a release. Teleport then refuses the
			// release, because CanTeleport is false and it is not forced.
			if (!CanTeleport)
			{
				trackPadPressed = false;
			}

			// A fresh press clears any leftover selection on every active zone before seeking
			// starts.
			if (!isSeeking && trackPadPressed)
			{
				for (int i = 0; i < zones.Count; i++)
				{
					if (zones[i].isActiveAndEnabled)
					{
						zones[i].Deselect();
					}
				}
			}
			else if (isSeeking && !trackPadPressed)
			{
                // A release teleports only to a selected zone other than the current one, after a
                // long enough hold. For example, a 0.25 s hold does nothing, while a 0.3 s hold
                // teleports.
                if (targetZone != null && targetZone != currentZone && teleportButtonTime >= TELEPORT_BUTTON_DELAY_SEC)
                {
					Teleport(targetZone, false, true, true);
				}
				for (int i = 0; i < zones.Count; i++)
				{
					if (zones[i].isActiveAndEnabled)
					{
						zones[i].Deselect();
					}
				}
				targetZone = null;
			}

			// The release branch above has already read the hold time, so resetting it here is
			// safe.
			if (trackPadPressed)
			{
				teleportButtonTime += Time.deltaTime;
				UpdateZoneSelection();
				UpdateMarkers();
			}
			else
			{
				teleportButtonTime = 0;	
			}

			isSeeking = trackPadPressed;
			
			// A moving current zone drags the head origin every frame. This copies position and
			// rotation only, not the playspace scale and offsets that SnapHeadOrigin applies.
			if (currentZone != null && currentZone.CanMove)
			{
				Transform headOrigin = LanlaLinStorage.Instance.MasterHMDAndInputController.HeadOrigin;
				headOrigin.position = currentZone.transform.position;
				headOrigin.rotation = currentZone.transform.rotation;
			}
			for (int i = 0; i < currentHandZones.Length; i++)
			{
				TeleportZone handZone = currentHandZones[i];
				if (handZone != null && handZone.CanMove)
				{
					Transform handOrigin = null;
					// Only indices 0 and 1 are looked up in Hands. Any other index leaves
					// handOrigin null and logs an error.
					if (i == 0 || i == 1)
					{
						handOrigin = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[i].Origin;
					}
					if (handOrigin != null)
					{
						handOrigin.position = handZone.transform.position;
						handOrigin.rotation = handZone.transform.rotation;
					}
					else
					{
						Debug.LogError("Hand origin index mismatch: " + i);
					}
				}
			}
			
		}

		private void UpdateZoneSelection()
		{
			// Hits that are inactive, or that refuse player-initiated teleports, keep the previous
			// target selected. Only a change of target swaps the selection and places the marker,
			// and UpdateMarkers refreshes it while the trackpad is held.
			TeleportZone seekZone = SeekTargetZone();
			if (seekZone == null || !seekZone.isActiveAndEnabled)
			{
				return;
			}
			if (!seekZone.AllowPlayerInitiatedTeleports)
			{
				return;
			}
			if (seekZone != targetZone)
			{
				if (targetZone != null)
				{
					targetZone.Deselect();
				}
				seekZone.Select();
				seekZone.UpdateTargetMarker(currentZone, headTransform);
				targetZone = seekZone;
			}
		}

		private TeleportZone SeekTargetZone()
		{
			// Aims from the head if gaze is on or no hand has ever pressed. Otherwise it aims from
			// the seeking hand's transform.
			Transform seekTransform = headTransform.transform;
			if (seekingController != null && !useGaze)
			{
				seekTransform = seekingController.transform;
			}
			Vector3 seekOrigin = seekTransform.position;
			Vector3 seekDirection = seekTransform.forward;
			Debug.DrawRay(seekTransform.position, seekTransform.forward, Color.cyan);
			return SeekTargetZone(seekOrigin, seekDirection, MAX_SEEK_DISTANCE);
		}

        /// <summary>
        /// Raycasts against layerMask, counting trigger colliders, and lets the hit object's
        /// ITeleportZonePointer choose the zone with the distance left over. For example, a reach
        /// of 10 with a hit at 4 passes 6. Returns null when nothing is hit or the hit object has
        /// no pointer.
        /// </summary>
        public TeleportZone SeekTargetZone(Vector3 seekOrigin, Vector3 seekDirection, float seekDistance)
        {
			RaycastHit hit;
			if (Physics.Raycast(seekOrigin, seekDirection, out hit, seekDistance, layerMask, QueryTriggerInteraction.Collide))
			{
				ITeleportZonePointer pointer = hit.transform.GetComponent<ITeleportZonePointer>();
				if (pointer != null)
				{
					return pointer.GetTargetZone(hit.point, seekDirection, seekDistance - hit.distance);
                }
            }
			return null;
        }
		
		private void UpdateMarkers()
		{
			if (isSeeking && targetZone != null)
			{
				targetZone.UpdateTargetMarker(currentZone, headTransform);
			}
		}
		
		/// <summary>
		/// Expresses obj's position in fromZone's local space and re-emits it from toZone's. With
		/// alignToGround, the local height is zeroed first, so obj lands on the target zone's
		/// plane.
		/// </summary>
		private Vector3 MapPositionBetweenZones(TeleportZone fromZone, TeleportZone toZone, Transform obj, bool alignToGround)
		{
			if (alignToGround)
			{
				Vector3 pos = fromZone.transform.InverseTransformPoint(obj.position);
				pos.y = 0;
				return toZone.transform.TransformPoint(pos);
			}
			else
			{
				return toZone.transform.TransformPoint(fromZone.transform.InverseTransformPoint(obj.position));
			}
		}
		
		/// <summary>
		/// Passes obj's Euler angles through the two zones' transforms as if they were a vector.
		/// With alignToGround, only the local y component is kept.
		/// </summary>
		private Quaternion MapRotationBetweenZones(TeleportZone fromZone, TeleportZone toZone, Transform obj, bool alignToGround)
		{
			if (alignToGround)
			{
				Vector3 rot = fromZone.transform.InverseTransformVector(obj.eulerAngles);
				rot.x = 0;
				rot.z = 0;
				return Quaternion.Euler(toZone.transform.TransformVector(rot));
			}
			else
			{
				return Quaternion.Euler(toZone.transform.TransformVector(fromZone.transform.InverseTransformVector(obj.eulerAngles)));
			}
		}

		#region Out of Context Teleports
        /// <summary>
        /// Looks up the zone registered for this data and teleports there. This overload cannot
        /// force a teleport.
        /// </summary>
        public Coroutine Teleport(UniqueObjectData zoneData, bool ninjaMode = false, bool registerEvent = true, bool playTeleportAudio = true)
        {
			return Teleport(UniqueObjectManager.Instance.GetComponentByUniqueObjectData<TeleportZone>(zoneData), ninjaMode, registerEvent, playTeleportAudio);
        }

        /// <summary>
        /// Initiates a coroutine to perform a teleport over a few frames. Returns the coroutine invoked
        /// </summary>
        public Coroutine Teleport(TeleportZone zone, bool ninjaMode = false, bool registerEvent = true, bool playTeleportAudio = true, bool forceTeleport = false)
		{
            if (forceTeleport)
            {
				// Forcing first stops any running teleport, so that teleport's remaining steps
				// never happen.
				CancelTeleport();
            }
			// && binds before ||, so a forced call always starts. Otherwise it needs CanTeleport
			// and no teleport in progress, and it returns null when refused.
			if (CanTeleport && teleportCoroutine == null || forceTeleport)
            {
				Coroutine routine = StartCoroutine(TeleportAsync(zone, ninjaMode, registerEvent, playTeleportAudio));
				// A ninja teleport ends inside StartCoroutine, so its handle is not kept.
				teleportCoroutine = ninjaMode ? null : routine;
				return routine;
            }
			return null;
        }

		public void CancelTeleport()
        {
            // A stopped coroutine never reaches its end. If it was mid-fade, no origin moves, no
            // events fire and the fade-in is not started.
            if (teleportCoroutine != null)
            {
				StopCoroutine(teleportCoroutine);
				teleportCoroutine = null;
            }
        }

		public void TeleportHead(TeleportZone zone, bool registerEvent)
        {
			// Snaps the head origin before recording anything. TELEPORTED is always recorded when
			// events are on, while FROM and TO need world data on the target. The zone then
			// becomes current, and OnTeleport gets the zone it replaced.
			TeleportZone prevZone = currentZone;
			SnapHeadOrigin(zone);			
            if (registerEvent)
            {
				WorldEventsManager.Instance.EventOccurredSingleItem(LanlaLinStorage.Instance.MasterHMDAndInputController.Head.WorldItem.Data, "TELEPORTED");
                if (zone.WorldItemData != null)
                {
					// With no current zone (it was unregistered), there is nothing to come from.
					if (prevZone != null)
					{
						WorldEventsManager.Instance.EventOccurredItemAppliedToItem(LanlaLinStorage.Instance.MasterHMDAndInputController.Head.WorldItem.Data, prevZone.WorldItemData, "TELEPORTED_FROM");
					}
					WorldEventsManager.Instance.EventOccurredItemAppliedToItem(LanlaLinStorage.Instance.MasterHMDAndInputController.Head.WorldItem.Data, zone.WorldItemData, "TELEPORTED_TO");
				}
            }
			SetCurrentZone(zone);
            if (OnTeleport != null)
            {
				OnTeleport(zone, prevZone);
            }
		}

		public void TeleportHand(int handIndex, TeleportZone zone, bool registerEvent)
        {
            // Snaps the hand origin, then carries or releases whatever the hand holds, and records
            // the hand's new zone last.
            MasterHMDAndInputController hmd = LanlaLinStorage.Instance.MasterHMDAndInputController;
            SnapHandOrigin(handIndex, zone);
            // Held-item handling runs only for indices within the hand count.
            if (handIndex < hmd.Hands.Count)
            {
				InteractionHandController interactionHand = hmd.Hands[handIndex].InteractionHandController;
				// A hand whose zone was unregistered stands at the world origin, as SnapHandOrigin
				// places it, so a held item is carried from world space.
				Transform handZoneTransform = currentHandZones[handIndex] != null ? currentHandZones[handIndex].transform : null;
				// If a hand is holding an item, we intervene to manually teleport what they are holding
				if (interactionHand.IsGrabbableCurrInHand)
				{
					// Positional grabbables are simply released. Other pickupables keep their pose
					// relative to the hand by mimicking from the old hand zone to the new one, and
					// are reparented under the target zone's transient scene root.
					if (interactionHand.CurrGrabbedItem is PickupableItem)
					{
						if (interactionHand.CurrGrabbedItem is PositionalGrabbableController)
						{
							interactionHand.TryRelease(false, true);
						}
						else
						{
							MimicTransform.Mimic(interactionHand.CurrGrabbedItem.transform, handZoneTransform, interactionHand.CurrGrabbedItem.transform, zone.transform);

							interactionHand.CurrGrabbedItem.transform.SetParent(zone.GetTransientSceneRoot(), true);
							if (registerEvent)
							{
								WorldEventsManager.Instance.EventOccurredSingleItem(interactionHand.CurrGrabbedItem.InteractableItem.WorldItemData, "TELEPORTED");
							}
						}
					}
					else if (interactionHand.CurrGrabbedItem.GetComponent<GrabbableHinge>() && interactionHand.CurrGrabbedItem.GetComponent<ConfigurableJoint>())
					{
						// For a hinge grabbable with a joint, the joint's connected pickupable is
						// carried instead of the hinge itself. Nothing moves if that connected
						// body has no PickupableItem.
						Rigidbody connectedRigidbody = interactionHand.CurrGrabbedItem.GetComponent<ConfigurableJoint>().connectedBody;
						PickupableItem connectedPickupableItem = null;
						if (connectedRigidbody != null)
						{
							connectedPickupableItem = connectedRigidbody.GetComponent<PickupableItem>();
						}
						if (connectedRigidbody != null && connectedPickupableItem != null)
						{
							MimicTransform.Mimic(connectedPickupableItem.transform, handZoneTransform, connectedPickupableItem.transform, zone.transform);
							connectedPickupableItem.transform.SetParent(zone.GetTransientSceneRoot(), true);
							if (registerEvent)
							{
								WorldEventsManager.Instance.EventOccurredSingleItem(interactionHand.CurrGrabbedItem.InteractableItem.WorldItemData, "TELEPORTED");
								WorldEventsManager.Instance.EventOccurredSingleItem(connectedPickupableItem.InteractableItem.WorldItemData, "TELEPORTED");
						}
						}
					}
					else
					{
						// Any other held item is released rather than carried.
						interactionHand.TryRelease(false, true);
					}
				}
			}
			// Set last, so the mapping above still used the hand's old zone as its source.
			currentHandZones[handIndex] = zone;
        }
		
		private IEnumerator TeleportAsync(TeleportZone zone, bool ninjaMode, bool registerEvent, bool playTeleportAudio)
		{
			// Captured before any yield, so OnWillTeleport reports the zone that was current when
			// the teleport began.
			TeleportZone prevZone = currentZone;
            if (!ninjaMode)
			{
                if (playTeleportAudio && teleportLorvevelAudioSource != null && teleportClip != null)
                {
					teleportLorvevelAudioSource.Play(teleportClip);
				}
				// The fade-out is awaited, but the fade-in is only started, so the origins move at
				// the darkest point while the screen fades back in.
				yield return LanlaLinStorage.Instance.MasterHMDAndInputController.ScreenFader.FadeOut(BLINK_DURATION / 2.0f, false);
				 LanlaLinStorage.Instance.MasterHMDAndInputController.ScreenFader.FadeIn(BLINK_DURATION / 2.0f, false);

			}
            if (OnWillTeleport != null)
            {
				OnWillTeleport(zone, prevZone);
			}
			
			// Both hands move before the head, so OnTeleport fires only once all three origins are
			// at the target.
			TeleportHand(0, zone, registerEvent);
			TeleportHand(1, zone, registerEvent);
			TeleportHead(zone, registerEvent);

			// Marks the teleport finished. For a ninja teleport, this runs inside StartCoroutine,
			// before Teleport stores its null.
			teleportCoroutine = null;
		}
		#endregion

		#region Playspace Offsets
		/// <summary>
		/// Re-applies the playspace adjustments to every origin, using the zones each one currently
		/// follows.
		/// </summary>
		private void SnapPlayerOrigins()
        {
			SnapHeadOrigin(currentZone);
			SnapHandOrigin(0, currentHandZones[0]);
			SnapHandOrigin(1, currentHandZones[1]);
        }

		/// <summary>
		/// Sets the origin to the zone's world pose and lossy scale, or to the world origin at unit
		/// scale when there is no zone. It then multiplies in the playspace scalar, applies the
		/// rotational offset locally and translates along the origin's own axes, scaled by its x
		/// scale. For example, a scalar of 2, zone scale 1 and offset (0,0,1) move the origin 2
		/// units along its forward.
		/// </summary>
		private void SnapHeadOrigin(TeleportZone zone)
        {
			Transform headOrigin = LanlaLinStorage.no_instantiate_instance.MasterHMDAndInputController.HeadOrigin;
			if (zone != null)
			{
				headOrigin.position = zone.transform.position;
				headOrigin.rotation = zone.transform.rotation;
				headOrigin.localScale = zone.transform.lossyScale;
			}
			else
			{
				headOrigin.position = Vector3.zero;
				headOrigin.rotation = Quaternion.identity;
				headOrigin.localScale = Vector3.one;
			}
			headOrigin.localScale *= LanlaLinStorage.no_instantiate_instance.PlayspaceScalar;

			headOrigin.localRotation *= LanlaLinStorage.no_instantiate_instance.PlayspaceRotationalOffset;
			headOrigin.Translate(LanlaLinStorage.no_instantiate_instance.PlayspacePositionalOffset * headOrigin.localScale.x);
		}

		/// <summary>
		/// Same steps as SnapHeadOrigin, applied to one hand's origin.
		/// </summary>
		private void SnapHandOrigin(int handIndex, TeleportZone zone)
        {
			Transform handOrigin = LanlaLinStorage.no_instantiate_instance.MasterHMDAndInputController.Hands[handIndex].Origin;
			if (zone != null)
			{
				handOrigin.position = zone.transform.position;
				handOrigin.rotation = zone.transform.rotation;
				handOrigin.localScale = zone.transform.lossyScale;
			}
			else
			{
				handOrigin.position = Vector3.zero;
				handOrigin.rotation = Quaternion.identity;
				handOrigin.localScale = Vector3.one;
			}
			handOrigin.localScale *= LanlaLinStorage.no_instantiate_instance.PlayspaceScalar;

			handOrigin.localRotation *= LanlaLinStorage.no_instantiate_instance.PlayspaceRotationalOffset;

			handOrigin.Translate(LanlaLinStorage.no_instantiate_instance.PlayspacePositionalOffset * handOrigin.localScale.x);
		}

		private void OnPlayspacePositionalOffsetChanged(Vector3 offset)
        {
			SnapPlayerOrigins();
		}

		private void OnPlayspaceRotationalOffsetChanged(Quaternion offset)
        {
			SnapPlayerOrigins();
		}

		private void OnPlayspaceScalarChanged(float scalar)
        {
			SnapPlayerOrigins();
		}

		#endregion

		#region Events
        private void MultiSceneController_OnSceneLoaded(LanlaLin.SceneManagement.MultiSceneController controller, UnityEngine.SceneManagement.Scene scene)
        {
			// Any scene load re-enables teleporting, undoing any block set earlier.
			CanTeleport = true;
		}
		#endregion
	}
}
