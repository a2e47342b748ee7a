/*
 * Asset holding a list of recycle entries and a fallback respawn UniqueObjectData, both set in the
 * inspector and exposed read-only apart from one setter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
	[CreateAssetMenu(menuName = "LanlaLin/SceneRecyclingData")]
	public class SceneRecyclingData : ScriptableObject
	{
		[SerializeField] private UniqueObjectData fallbackRespawnLocationUniqueObjectData;
		[SerializeField] private List<RecycleInfo> recycleInfos = new List<RecycleInfo>();

		public List<RecycleInfo> RecycleInfos { get { return recycleInfos; } }
		public UniqueObjectData FallbackRespawnLocationUniqueObjectData { get { return fallbackRespawnLocationUniqueObjectData; } }
		/// <summary>
		/// Only way to change the fallback from code; the list has no setter but is returned by
		/// reference.
		/// </summary>
		public void EditorSetFallbackRespawnLocationUniqueObjectData(UniqueObjectData f) { fallbackRespawnLocationUniqueObjectData = f; }
	}
}
