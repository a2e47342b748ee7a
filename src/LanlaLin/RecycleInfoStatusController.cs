/*
 * Wraps a RecycleInfo config and answers its queries. When the matching flag is set, it
 * substitutes in-game overrides for the minimum count, spawn locations and spawn prefabs. Clearing
 * an override resets only its flag, so the config value returns untouched. It also picks the next
 * replacement prefab, either at random or cycling with a remembered index, and builds an ordered
 * or shuffled list of spawn locations.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LanlaLin
{
	/// <summary>
	/// This class maintains the original and override values of data on a RecycleInfo.
	/// The values of the config can be overridden in game and the overrides are cached here in this class; when the base values
	/// are needed again the overrides can just be cleared.
	/// </summary>
	public class RecycleInfoStatusController
	{
		private RecycleInfo recycleInfo;
		/// <summary>
		/// Starts at -1 so the first CycleInOrder pick is index 0; only CycleInOrder reads or
		/// writes it.
		/// </summary>
		private int lastUsedPrefabIndex = -1;

		private bool enabled = true;

		// overrides
		private bool overrideMinimumNumber = false;
		private int minimumNumberOverrideValue = -1;
		private bool overrideSpawnLocations = false;
		private RecycleSpawnLocation[] cachedSpawnLocationOverride;
		private bool overrideSpawnPrefabs = false;
		private GameObject[] spawnPrefabsOverrideValue;

		public RecycleInfoStatusController(RecycleInfo info)
		{
			this.recycleInfo = info;
			this.enabled = true;
		}

		public bool Enabled
		{
			get { return enabled; }
		}

		public RecycleInfo RecycleInfo
		{
			get { return this.recycleInfo; }
		}

		public int MinimumQuantityToMaintainInScene
		{
			get
			{
				if (this.overrideMinimumNumber)
				{
					return this.minimumNumberOverrideValue;
				}
				return this.recycleInfo.MinimumQuantityToMaintainInScene;
			}
		}

		public GameObject[] PrefabsToSpawnAsReplacement
		{
			get
			{
				if (this.overrideSpawnPrefabs)
				{
					return this.spawnPrefabsOverrideValue;
				}
				// Without an override this returns ToArray of the config collection rather than
				// the collection itself, while the override branch returns the stored array as
				// given.
				return this.recycleInfo.PrefabsToSpawnAsReplacement.ToArray();
			}
		}

		public RecycleSpawnLocation[] PossibleSpawnLocations
		{
			get
			{
				if (this.overrideSpawnLocations)
				{
					return this.cachedSpawnLocationOverride;
				}
				return this.recycleInfo.PossibleSpawnLocations.ToArray();
			}
		}

		public List<WorldItemData> WorldItemsToMonitor
		{
			get
			{
				return this.recycleInfo.WorldItemsToMonitor;
			}
		}

		public RecycleInfo.RespawnPrefabSelectionMode PrefabSelectionMode
		{
			get
			{
				return this.recycleInfo.PrefabSelectionMode;
			}
		}

		public RecycleInfo.RespawnLocationSelectionMode LocationSelectionMode
		{
			get
			{
				return this.recycleInfo.LocationSelectionMode;
			}
		}

		public bool IsModified
		{
			get
			{
				return this.overrideMinimumNumber || this.overrideSpawnLocations || this.overrideSpawnPrefabs;
			}
		}

		public GameObject GetNextPrefabToSpawn()
		{
			int spawnIndex = 0;
			if (PrefabSelectionMode == RecycleInfo.RespawnPrefabSelectionMode.Random)
			{
				// Random.Range with int arguments excludes the upper bound, so with 3 prefabs this
				// yields 0, 1 or 2.
				spawnIndex = Random.Range(0, this.PrefabsToSpawnAsReplacement.Length);
			}
			else if (PrefabSelectionMode == RecycleInfo.RespawnPrefabSelectionMode.CycleInOrder)
			{
				spawnIndex = lastUsedPrefabIndex + 1;
				// Wraps to 0 past the end, so with 3 prefabs the picks go 0, 1, 2, 0. If an
				// override shortens the list, a remembered index past the new end also wraps to 0.
				if (spawnIndex >= this.PrefabsToSpawnAsReplacement.Length || spawnIndex < 0)
				{
					spawnIndex = 0;
				}
				this.lastUsedPrefabIndex = spawnIndex;
			}

			// Any other selection mode leaves spawnIndex at 0, so the first prefab is returned.
			return this.PrefabsToSpawnAsReplacement[spawnIndex];
		}

		public List<RecycleSpawnLocation> GetPrioritizedListOfSpawnLocations()
		{
			List<RecycleSpawnLocation> locs = new List<RecycleSpawnLocation>();

			// Any location mode other than Random and Ordered returns an empty list.
			if (LocationSelectionMode == RecycleInfo.RespawnLocationSelectionMode.Random)
			{
				List<RecycleSpawnLocation> possibleLocations = new List<RecycleSpawnLocation>();
				possibleLocations.AddRange(this.PossibleSpawnLocations);

				// Completely shuffle it by moving random entries from one collection to the other.
				while (possibleLocations.Count > 0)
				{
					// Each pass moves one randomly chosen remaining entry to the end of locs, so
					// every location appears exactly once in random order; for example, [A,B,C]
					// might yield [C,A,B].
					int index = Random.Range(0, possibleLocations.Count);
					locs.Add(possibleLocations[index]);
					possibleLocations.RemoveAt(index);
				}
			}
			else if (LocationSelectionMode == RecycleInfo.RespawnLocationSelectionMode.Ordered)
			{
				// For the Ordered selection just take the configured locations and place them in order
				locs.AddRange(this.PossibleSpawnLocations);
			}

			return locs;
		}

		public void SetEnabledState(bool en)
		{
			enabled = en;
		}

		public void SetOverrideMinimumNumber(int num)
		{
			this.overrideMinimumNumber = true;
			this.minimumNumberOverrideValue = num;
		}

		public void ClearMinimumNumberOverride()
		{
			this.overrideMinimumNumber = false;
		}

		public void SetOverrideSpawnLocations(UniqueObjectData[] locations)
		{
			this.overrideSpawnLocations = true;
			// A new array is built on each call, and every location is wrapped with false as the
			// second constructor argument.
			this.cachedSpawnLocationOverride = new RecycleSpawnLocation[locations.Length];

			for (int i = 0; i < locations.Length; i++)
			{
				this.cachedSpawnLocationOverride[i] = new RecycleSpawnLocation(locations[i], false);
			}
		}

		public void ClearSpawnLocationsOverride()
		{
			this.overrideSpawnLocations = false;
		}

		public void SetOverrideSpawnPrefabs(GameObject[] prefabs)
		{
			this.overrideSpawnPrefabs = true;
			// The caller's array is stored by reference, so later changes to it show through
			// PrefabsToSpawnAsReplacement.
			this.spawnPrefabsOverrideValue = prefabs;
		}

		public void ClearSpawnPrefabsOverride()
		{
			this.overrideSpawnPrefabs = false;
		}

		public void ClearAllOverrides()
		{
			ClearMinimumNumberOverride();
			ClearSpawnLocationsOverride();
			ClearSpawnPrefabsOverride();
		}
	}
}
