/*
 * A teleport destination that registers with the global teleportation controller, shows selected
 * and blocked states, and switches the background sky when the player enters it. Spawn code calls
 * Init to fill its data, pick a divider for the play-space width, close sides with colliders and
 * record its starting poses. While it is selected but not current, Update re-checks for obstacles
 * above the marker and passes clear or blocked colours to the marker, mimic, spot and coil.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LanlaLin.Teleportation
{
	public class TeleportZone : MonoBehaviour
	{
		/// <summary>
		/// Play-space widths in metres that pick a divider in Init; the width must match exactly,
		/// so any other width gets no divider.
		/// </summary>
		private const float X_SIZE_SMALL_LAYOUT = 2f;
		private const float X_SIZE_MEDIUM_LAYOUT = 2.5f;
		private const float X_SIZE_LARGE_LAYOUT = 3;

		public event PlayerEnteredTeleportZoneEventHandler PlayerEntered;
		public event PlayerExitedTeleportZoneEventHandler PlayerExited;

		/// <summary>
		/// World point under the player's head, mapped into this zone at floor height.
		/// UpdateTargetMarker sets it, and CheckBlocked uses it as the origin of its check.
		/// </summary>
		public Vector3 targetLookAt { get; private set; }

		[SerializeField] private Renderer spotRenderer;
		[SerializeField] private ParticleSystem spotPFX;
		[SerializeField] private Transform teleportMarker;
		[SerializeField] private Material deselectedMaterial;
		[SerializeField] private Material selectedMaterial;
		[SerializeField] public WorldItem worldItem;
		[SerializeField] public UniqueObject uniqueObject;

		[SerializeField] private List<GameObject> glowToggleRenderers = new List<GameObject>();
		[SerializeField] private List<UVScroll> glowUVScrollToggles = new List<UVScroll>();
		[SerializeField] private List<Renderer> glowEmisColorRenderers = new List<Renderer>();
		[SerializeField] private Color disabledGlowColor = Color.gray;
		[SerializeField] private Color enabledGlowColor = Color.blue;
		[SerializeField] private Color selectedGlowColor = Color.cyan;
		[SerializeField] private GameObject playerMimic;
		[SerializeField] private Renderer[] playerMimicRenderers;
		[SerializeField] private Color baseCylinderColor = Color.cyan;
		[SerializeField] private Color blockingCylinderColor = Color.red;
		[SerializeField] private Color baseSpotColor = Color.cyan;
		[SerializeField] private Color blockingSpotColor = Color.red;
		[SerializeField] private GameObject dividerSmall;
		[SerializeField] private GameObject dividerMedium;
		[SerializeField] private GameObject dividerLarge;
		[SerializeField] private Collider frontCollider;
		[SerializeField] private Collider backCollider;
		[SerializeField] private Collider leftCollider;
		[SerializeField] private Collider rightCollider;
		[SerializeField] private Collider topCollider;
		[SerializeField] private Collider bottomCollider;
		[SerializeField] private RenderSliceView eyeView;
		[SerializeField] private float blockCheckRadius = .2f;
		[SerializeField] private bool allowPlayerInitiatedTeleports = true;

		private bool canMove;
		private bool isSelected;
		private bool isCurrent;
		private TeleportationController teleportationController;
		private TeleportCoilController teleportCoil;
		private bool isAnimating;
		private bool isClear;
		private LayerMask blockCheckLayerMask;
		/// <summary>
		/// Created only when Init receives sky data; null means this zone never changes the
		/// background.
		/// </summary>
		private UniqueObjectRef<RenderSliceView> skyViewRef;
		private bool skyViewSet;
		private Vector3 origPos;
		private Quaternion origRot;
		private Vector3 origColliderRootPos;
		private Quaternion origColliderRootRot;
		private Vector3 origDividerPos;
		private Quaternion origDividerRot;

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
		}

		public UniqueObjectData UniqueObjectData
		{
			get
			{
				return uniqueObject.UniqueObjectData;
			}
		}

		public WorldItemData WorldItemData
		{
			get
			{
				return worldItem.Data;
			}
		}

		public bool CanMove
		{
			get
			{
				return canMove;
			}
		}

		public bool AllowPlayerInitiatedTeleports
		{
			get
			{
				return allowPlayerInitiatedTeleports;
			}
		}

		public RenderSliceView SkyView
		{
			get
			{
				return skyViewRef != null ? skyViewRef.Object : null;
			}
		}

		/// <summary>
		/// True while the player is in this zone, it has a sky reference, and TrySetSkyView has not
		/// yet succeeded, for example because the sky object was not valid yet.
		/// </summary>
		public bool NeedsToActivateSkyView
		{
			get
			{
				return isCurrent && skyViewRef != null && !skyViewSet;
			}
		}

		public RenderSliceView EyeView
		{
			get
			{
				return eyeView;
			}
		}

		public void Init(
			WorldItemData worldItemData,
			UniqueObjectData uniqueObjectData,
			UniqueObjectData skyData,
			TeleportCoilController teleportCoil,
			bool showDivider,
			Vector3 dividerOffset,
			bool canMove,
			bool openFront,
			bool openBack,
			bool openLeft,
			bool openRight,
			bool openTop,
			bool openBottom,
			bool allowPlayerInitiatedTeleports
		) {
			worldItem.ManualSetData(worldItemData);
			uniqueObject.ManualChangeUniqueObjectData(uniqueObjectData);
			this.teleportCoil = teleportCoil;

			// The width defaults to 3 m when no room configuration is active, which selects the
			// large divider.
			float playSpaceXSize = 3f;
			if (LanlaLin.PlaySpaceCustomizer.Room.hasActiveConfiguration)
			{
				playSpaceXSize = LanlaLin.PlaySpaceCustomizer.Room.activeRoom.configuration.sizeInMeters.x;
			}
			
			// Only the divider that matches the width is touched. For example, a 2.5 m room sets
			// dividerMedium active only if showDivider is set and places it at dividerOffset,
			// while the small and large dividers stay as the prefab had them.
			if(playSpaceXSize == X_SIZE_SMALL_LAYOUT){
				dividerSmall.SetActive(showDivider);
				dividerSmall.transform.localPosition = dividerOffset;
			}
			else if(playSpaceXSize == X_SIZE_MEDIUM_LAYOUT){
				dividerMedium.SetActive(showDivider);
				dividerMedium.transform.localPosition = dividerOffset;
			}
			else if(playSpaceXSize == X_SIZE_LARGE_LAYOUT){
				dividerLarge.SetActive(showDivider);
				dividerLarge.transform.localPosition = dividerOffset;
			}
			else{
				Debug.LogError("Playspace size was not recognized!!");
			}

			this.canMove = canMove;
			// Each closed side enables its blocking collider. Open sides are left as the prefab
			// had them, so Init never deactivates a collider.
			if(!openFront){
				frontCollider.gameObject.SetActive(true);
			}
			if(!openBack){
				backCollider.gameObject.SetActive(true);
			}
			if(!openLeft){
				leftCollider.gameObject.SetActive(true);
			}
			if(!openRight){
				rightCollider.gameObject.SetActive(true);
			}
			if(!openTop){
				topCollider.gameObject.SetActive(true);
			}
			if(!openBottom){
				bottomCollider.gameObject.SetActive(true);
			}
			this.allowPlayerInitiatedTeleports = allowPlayerInitiatedTeleports;
			if(skyData != null){
				skyViewRef = new UniqueObjectRef<RenderSliceView>(skyData);
			}
			origPos = transform.position;
			origRot = transform.rotation;
			origColliderRootPos = topCollider.transform.parent.position;
			origColliderRootRot = topCollider.transform.parent.rotation;
			origDividerPos = dividerLarge.transform.position;
			origDividerRot = dividerLarge.transform.rotation;
		}

		private void Awake()
		{
			// Registers in Awake and unregisters in OnDestroy, so the controller's list follows
			// the zone's lifetime. With no controller, the zone runs unregistered.
			teleportationController = GlobalStorage.Instance.TeleportationController;
			if(teleportationController != null){
				teleportationController.RegisterTeleportZone(this);
			}
			blockCheckLayerMask = 2147483391;
		}

		private void OnDestroy()
		{
			if(teleportationController != null){
				teleportationController.UnregisterTeleportZone(this);
			}
		}

		/// <summary>
		/// Resets the glow to the enabled, unselected look, subscribes to teleports, and checks for
		/// obstacles at once so the colours are right before any selection.
		/// </summary>
		private void OnEnable()
		{
			for(int i = 0;i < glowEmisColorRenderers.Count; i ++)
			{
				var glowColorRenderer = glowEmisColorRenderers[i];
				glowColorRenderer.material.SetColor("_EmissionColor", enabledGlowColor);
			}

			for(int i = 0; i < glowUVScrollToggles.Count; i ++)
			{
				var glowUV = glowUVScrollToggles[i];
				glowUV.enabled = false;
			}

			if(teleportationController != null){
				teleportationController.OnTeleport += TeleportationController_OnTeleport;
			}
			CheckBlocked();
		}

		/// <summary>
		/// Deselect runs first so the marker, mimic and coil are reset. The glow is then forced off
		/// and dimmed, and the teleport handler is removed to match OnEnable.
		/// </summary>
		private void OnDisable()
		{
			Deselect();
			for(int i = 0; i < glowToggleRenderers.Count; i ++)
			{
				var glow = glowToggleRenderers[i];
				if(glow != null)
				{
					glow.SetActive(false);
				}
			}
			for(int i = 0;i < glowEmisColorRenderers.Count; i ++)
			{
				var glowColorRenderer = glowEmisColorRenderers[i];
				if(glowColorRenderer != null)
				{
					glowColorRenderer.material.SetColor("_EmissionColor", disabledGlowColor);
				}
			}

			if(teleportationController != null){
				teleportationController.OnTeleport -= TeleportationController_OnTeleport;
			}
		}

		private void Update()
		{
			if(!isCurrent && isSelected){
				CheckBlocked();
				if(teleportCoil != null){
					teleportCoil.SetSelected(targetLookAt);
				}
			}
		}

		/// <summary>
		/// Sweeps a sphere of blockCheckRadius 1.5 units straight up from world height 0.1 under
		/// the target point, ignoring triggers, and any hit marks the zone blocked. The start
		/// height is fixed in world space, not relative to the zone.
		/// </summary>
		private void CheckBlocked()
		{
			RaycastHit hit;
			Vector3 castOriginWorldPos = targetLookAt;
			castOriginWorldPos.y = 0.1f;
			var ray = new Ray(castOriginWorldPos, Vector3.up);
			if(Physics.SphereCast(ray, blockCheckRadius, out hit, 1.5f, blockCheckLayerMask, QueryTriggerInteraction.Ignore)){
				SetClear(false);
			}
			else{
				SetClear(true);
			}
		}

		/// <summary>
		/// isSelected is set even for the current zone, so a later Deselect still clears it. Only
		/// other zones get the selected glow, the obstacle check and the marker tween.
		/// </summary>
		public void Select()
		{
			this.isSelected = true;

			//if current zone don't do anything, just return.
			if(GlobalStorage.Instance.TeleportationController.CurrentZone == this)
			{
				return;
			}
		
			for(int i = 0;i < glowEmisColorRenderers.Count; i ++)
			{
				var glowColorRenderer = glowEmisColorRenderers[i];
				glowColorRenderer.material.SetColor("_EmissionColor", selectedGlowColor);
			}

			for(int i = 0; i < glowUVScrollToggles.Count; i ++)
			{
				var glowUV = glowUVScrollToggles[i];
				glowUV.enabled = true;
			}

			for(int i = 0; i < glowToggleRenderers.Count; i ++)
			{
				var glow = glowToggleRenderers[i];
				if(glow != null)
				{
					glow.SetActive(true);
				}
			}

			CheckBlocked();
			StartCoroutine(TweenVisuals());
		}

		/// <summary>
		/// Waits one frame and stops if the zone was deselected in the meantime. It then grows the
		/// marker and spot particles from zero and fades the mimic in from clear over 0.3 s minus
		/// the frame time, so the effect ends about 0.3 s after Select.
		/// </summary>
		private IEnumerator TweenVisuals()
		{
			yield return null;
			if(!isSelected){ yield break; }
			
			playerMimic.SetActive(true);
			teleportMarker.gameObject.SetActive(true);
			var tweenTrans = teleportMarker.transform;
			isAnimating = true;
			Go.killAllTweensWithTarget(tweenTrans);
			tweenTrans.localScale = Vector3.zero;
			Go.to(tweenTrans, 0.3f - Time.deltaTime, new GoTweenConfig()
			    .scale(Vector3.one).onComplete(
					thisTween => {
						// Clearing isAnimating here lets SetClear recolour again; any SetClear
						// during the tween only stored isClear.
						isAnimating = false;
					}
				)
			);
			Go.killAllTweensWithTarget(spotPFX);
			spotPFX.startSize = 0f;
			Go.to(spotPFX, 0.3f - Time.deltaTime, new GoTweenConfig().floatProp("startSize", 1f));
			for (int i = 0; i < playerMimicRenderers.Length; i++)
			{
				Color tweenColor = baseCylinderColor;
				if(!isClear)
				{
					tweenColor = blockingCylinderColor;
				}
				Go.killAllTweensWithTarget(playerMimicRenderers[i]);
				spotPFX.startSize = 0f;
				playerMimicRenderers[i].material.color = Color.clear;
				Go.to(playerMimicRenderers[i], 0.3f - Time.deltaTime, new GoTweenConfig().materialColor(tweenColor).setEaseType(GoEaseType.QuartIn));
			}
		}

		/// <summary>
		/// Returns the glow, UV scrolling and glow objects to the unselected state, hides the mimic
		/// and marker, and tells the coil it is deselected. OnDisable calls it too.
		/// </summary>
		public void Deselect()
		{
			this.isSelected = false;
			for(int i = 0; i < glowEmisColorRenderers.Count; i ++)
			{
				var glowColorRenderer = glowEmisColorRenderers[i];
				if(glowColorRenderer != null)
				{
					glowColorRenderer.material.SetColor("_EmissionColor", enabledGlowColor);
				}
			}


			for(int i = 0; i < glowUVScrollToggles.Count; i ++)
			{
				var glowUV = glowUVScrollToggles[i];
				glowUV.enabled = false;
			}

			for (int i = 0; i < glowToggleRenderers.Count; i++)
			{
				var glow = glowToggleRenderers[i];
				if(glow != null)
				{
					glow.SetActive(false);
				}
			}

			if(playerMimic != null){
				playerMimic.SetActive(false);
			}
			teleportMarker.gameObject.SetActive(false);

			if(teleportCoil != null){
				teleportCoil.SetDeselected();
			}

		}

		/// <summary>
		/// Acts only on a change, so repeated calls with the same value raise no duplicate events.
		/// Entering fires PlayerEntered, sets the mimic root to this zone and tries to show its
		/// sky; leaving fires PlayerExited and clears the background only if this zone had set it.
		/// </summary>
		public void SetCurrent(bool isCurrent)
		{
			if(isCurrent != this.isCurrent)
			{
				this.isCurrent = isCurrent;
				if(isCurrent)
				{
					if(PlayerEntered != null) PlayerEntered(this);

					// Set SkyView depending on current zone
					GlobalStorage.Instance.RenderSliceManager.SetMimicSourceRoot(transform);
					if(skyViewRef != null)
					{
						TrySetSkyView();
					}
				}
				else
				{
					if(PlayerExited != null) PlayerExited(this);

					if(skyViewSet){
						//extra safety layer so no gameobject that is instantiated things still try to use this set to null object 
						if(GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.RenderSliceManager != null)
						{
							GlobalStorage.no_instantiate_instance.RenderSliceManager.SetSliceView(RenderSlice.Background, null);
						}
						skyViewSet = false;
					}
				}
			}
		}

		/// <summary>
		/// Callers must make sure skyViewRef is not null, since it is read without a check. If the
		/// sky is not valid yet, skyViewSet stays false so a later retry can succeed.
		/// </summary>
		public void TrySetSkyView()
		{
			if(skyViewRef.IsValid)
			{
				GlobalStorage.Instance.RenderSliceManager.SetSliceView(RenderSlice.Background, skyViewRef.Object);
				GlobalStorage.Instance.RenderSliceManager.SetSliceEnabled(RenderSlice.Background, true);
				skyViewSet = true;
			}
		}

		/// <summary>
		/// Always records isClear, but while the marker tween runs it leaves the colours alone.
		/// Otherwise it sets the spot, mimic, particle and coil colours to the clear or blocked
		/// pair.
		/// </summary>
		public void SetClear(bool isClear)
		{
			this.isClear = isClear;
			if(isAnimating){ return; }
			Color cylinderColor = baseCylinderColor;
			Color spotColor = baseSpotColor;
			if(!isClear)
			{
				cylinderColor = blockingCylinderColor;
				spotColor = blockingSpotColor;
			}
			spotRenderer.material.SetColor("_Color", spotColor);
	        for (int i = 0; i < playerMimicRenderers.Length; i++)
	        {
	            playerMimicRenderers[i].material.color = cylinderColor;
	        }
	        spotPFX.startColor = spotColor;

			if(teleportCoil != null){
				if(isClear)
				{
					teleportCoil.SetClearColor();
				}
				else{
					teleportCoil.SetBlockedColor();
				}
			}
		}

		/// <summary>
		/// Maps the head's position in the current zone into this zone, so the marker sits where
		/// the player would stand after teleporting. For example, a head 0.5 m right of the current
		/// zone's centre puts the marker 0.5 m right of this zone's centre, 0.01 local units up.
		/// </summary>
		public void UpdateTargetMarker(TeleportZone currentZone, Transform headTransform)
		{
			Vector3 ltHeadPos = currentZone.transform.InverseTransformPoint(headTransform.position);
			ltHeadPos.y = 0.01f;
			targetLookAt = transform.TransformPoint(ltHeadPos);
			teleportMarker.position = targetLookAt;
		}

		/// <summary>
		/// Sparks the coil from the source zone to this one only when this zone is the destination,
		/// is active and has a coil.
		/// </summary>
		private void TeleportationController_OnTeleport(TeleportZone to, TeleportZone from)
		{
			if(to == this && gameObject.activeInHierarchy && teleportCoil != null)
			{
				teleportCoil.Spark(from.transform, to.transform);
			}
		}
	}
}
