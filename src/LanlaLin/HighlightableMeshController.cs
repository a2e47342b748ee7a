/*
 * Shows or hides an outline over each listed mesh to follow the selection state of the
 * InteractableItem on the same object. Awake builds one ModelOutlineContainer per MeshFilter. It
 * reuses one found as the filter's last child, or instantiates a skinned or plain prefab from
 * LanlaLinSettings, and parents it under that filter. Selection and deselection events, subscribed
 * while enabled, turn the outline renderers on or off. The outline array keeps the same indexes as
 * meshFilters, and ForceRefreshMeshes rebuilds or refreshes it after the filters change.
 */
using UnityEngine;

namespace LanlaLin
{
	[RequireComponent(typeof(InteractableItem))]
	public class HighlightableMeshController : MonoBehaviour
	{
		/// <summary>
		/// Index i holds the outline for meshFilters[i], or null when that filter is null.
		/// </summary>
		public ModelOutlineContainer[] ModelOutlineContainers
		{
			get
			{
				return modelOutlineContainers;
			}
		}

		public MeshFilter[] MeshFilters
		{
			get
			{
				return meshFilters;
			}
			set
			{
				meshFilters = value;
			}
		}
		
		/// <summary>
		/// The setter does not keep this in step with MeshFilters; RecacheMeshRenderersIfNecessary
		/// does that, and only when the two lengths differ.
		/// </summary>
		public MeshRenderer[] MeshRenderers
		{
			get
			{
				return meshRenderers;
			}
	
			set
			{
				meshRenderers = value;
			}
		}
			
		[SerializeField]
		private MeshFilter[] meshFilters;
		private InteractableItem interactableItem;

		private void Awake()
		{
			// Cached here because OnEnable, which runs after Awake, subscribes to this item's
			// events.
			interactableItem = GetComponent<InteractableItem>();
			Build();
			RecacheMeshRenderersIfNecessary();
		}

		// If the meshFilters array is changed then we need to recache the meshRenderers
		public void RecacheMeshRenderersIfNecessary()
		{
			// Runs only when both arrays exist and their lengths differ, so a null meshRenderers
			// stays null. For example, three filters, one null and one without a MeshRenderer,
			// give a new array of length 1.
			if (meshRenderers != null && meshFilters != null && meshRenderers.Length != meshFilters.Length)
			{
				// The first pass counts matches so the array is sized exactly; the second pass
				// fills it in filter order.
				int newMeshRenderersCount = 0;
				for (int i = 0; i < meshFilters.Length; ++i)
				{
					if (meshFilters[i] != null && meshFilters[i].GetComponent<MeshRenderer>() != null)
						newMeshRenderersCount++;
				}

				meshRenderers = new MeshRenderer[newMeshRenderersCount];
				int newI = 0;
				for (int i = 0; i < meshFilters.Length; ++i)
				{
					if (meshFilters[i] == null || meshFilters[i].GetComponent<MeshRenderer>() == null)
						continue;
					meshRenderers[newI] = meshFilters[i].GetComponent<MeshRenderer>();
					newI++;
				}
			}
		}

		[UnityEngine.HideInInspector, UnityEngine.SerializeField]
		private MeshRenderer[] meshRenderers;

		private ModelOutlineContainer[] modelOutlineContainers;
		
		private void Build(bool force = false)
		{
			// Outlines are created only when none exist; otherwise Build just hides the existing
			// ones.
			if (modelOutlineContainers == null || modelOutlineContainers.Length == 0)
			{
				modelOutlineContainers = new ModelOutlineContainer[meshFilters.Length];
				{
					int len = meshFilters.Length;
					MeshFilter meshFilter;
					for (int i = 0; i < len; ++i)
					{
						meshFilter = meshFilters[i];
						ModelOutlineContainer modelOutlineContainer = null;
						
						if (meshFilter == null)
							continue;
						
						// Attempt to grab current outline if it exists in this object's hierarchy
						if (!force && meshFilter.transform.childCount > 0)
						{
							// Only the last child is checked; if it has no ModelOutlineContainer,
							// the result is null and a new outline is created below.
							modelOutlineContainer = meshFilter.transform.GetChild(meshFilter.transform.childCount - 1).GetComponent<ModelOutlineContainer>();
						}
						
						SkinnedMeshRenderer skinnedMeshRenderer = meshFilter.gameObject.GetComponent<SkinnedMeshRenderer>();

						// Create our own outline if no preexisting ones exist (or it is the wrong type of previous one)
						bool createNewOutline = false;
						if (modelOutlineContainer == null)
						{
							createNewOutline = true;
						}
						else if (force && modelOutlineContainer.IsSkinned != (skinnedMeshRenderer != null))
						{
							Destroy(modelOutlineContainer.gameObject);
							createNewOutline = true;
						}

						if (createNewOutline)
						{
							if (skinnedMeshRenderer != null)
							{
								modelOutlineContainer = Instantiate(LanlaLinSettings.Instance.ModelOutlineSkinnedPrefab);
							}
							else
							{
								modelOutlineContainer = Instantiate(LanlaLinSettings.Instance.ModelOutlinePrefab);
							}
						}

						// The mesh is set on reused and new outlines alike, so a reused one picks
						// up the filter's current mesh.
						if (skinnedMeshRenderer != null)
						{
							modelOutlineContainer.SetMeshSkinned(meshFilter.mesh, skinnedMeshRenderer);
						}
						else
						{
							modelOutlineContainer.SetMesh(meshFilter.mesh);
						}

						modelOutlineContainer.gameObject.layer = meshFilter.gameObject.layer;
						// Passing false keeps the outline's local transform, so it sits relative
						// to the filter and moves with the mesh.
						modelOutlineContainer.transform.SetParent(meshFilter.transform, false);
						modelOutlineContainers[i] = modelOutlineContainer;
					}
				}
			}
			else
			{
				// Existing outlines are reset to hidden rather than rebuilt.
				ItemDeselected(interactableItem);
			}
		}

		private void Clear()
		{
			if (modelOutlineContainers != null)
			{
				for (int i = 0; i < modelOutlineContainers.Length; ++i)
				{
					if (modelOutlineContainers[i] != null)
						Destroy(modelOutlineContainers[i].gameObject);
				}
				// Nulling the array is what lets the next Build allocate and create outlines
				// again.
				modelOutlineContainers = null;
			}
		}
		
		/// <summary>
		/// With true, every outline is destroyed and recreated without reusing existing children.
		/// With false, each filter's current mesh is only pushed into the matching outline, and
		/// only if the array lengths still match.
		/// </summary>
		public void ForceRefreshMeshes(bool fullyClearAndRebuild = true)
		{
			if (fullyClearAndRebuild)
			{
				Clear();
				Build(true);
				RecacheMeshRenderersIfNecessary();
			}
			else if (modelOutlineContainers != null && meshFilters.Length == modelOutlineContainers.Length)
			{
				for (int i = 0; i < meshFilters.Length; ++i)
				{
					if (meshFilters[i] == null || modelOutlineContainers[i] == null)
						continue;
					SkinnedMeshRenderer skinnedRenderer = meshFilters[i].gameObject.GetComponent<SkinnedMeshRenderer>();
					if (skinnedRenderer != null)
					{
						modelOutlineContainers[i].SetMeshSkinned(meshFilters[i].mesh, skinnedRenderer);
					}
					else
					{
						modelOutlineContainers[i].SetMesh(meshFilters[i].mesh);
					}
				}
			}

			if (interactableItem != null)
			{
				// Re-syncs visibility with the item's current IsSelected after rebuilding or
				// refreshing.
				ForceUpdateItemSelected();
			}
		}

		public void ForceConnectionToInteractableItem(InteractableItem _interactableItem)
		{
			if (_interactableItem != null)
			{
				// Unhooks from the previous item first, so its events no longer toggle these
				// outlines.
				interactableItem.OnSelected -= ItemSelected;
				interactableItem.OnDeselected -= ItemDeselected;
				interactableItem = _interactableItem;
				interactableItem.OnSelected += ItemSelected;
				interactableItem.OnDeselected += ItemDeselected;
		}
			else
			{
				Debug.LogError("Tried to force connection to a null interactable item: " + gameObject.name, gameObject);
			}
		}

		private void OnEnable()
		{
			interactableItem.OnSelected += ItemSelected;
			interactableItem.OnDeselected += ItemDeselected;
		}

		private void OnDisable()
		{
			interactableItem.OnSelected -= ItemSelected;
			interactableItem.OnDeselected -= ItemDeselected;

			// Hides the outlines, since selection events stop arriving while disabled;
			// ItemDeselected ignores its argument.
			ItemDeselected(null);
		}

		private void ItemSelected(InteractableItem item)
		{
			SetModelOutlineControllerEnabled(true);
		}

		private void ItemDeselected(InteractableItem item)
		{
			SetModelOutlineControllerEnabled(false);
		}

		private void SetModelOutlineControllerEnabled(bool isEnabled)
		{
			int len = modelOutlineContainers.Length;
			for (int i = 0; i < len; ++i)
			{
				// Null slots, left by null mesh filters, are skipped.
				if (modelOutlineContainers[i] == null)
					continue;
				modelOutlineContainers[i].SetEnableRenderer(isEnabled);
			}
		}

		public void ForceUpdateItemSelected()
		{
			SetModelOutlineControllerEnabled(interactableItem.IsSelected);
		}
	}
}
