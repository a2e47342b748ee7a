/*
 * Maps world item data to bite and drinking sound effect groups and returns a random clip from the
 * matching group, or from a default set. Init flattens each serialized list of groups into a
 * dictionary keyed by every world item data a group lists. OnEnable runs Init, and the Get methods
 * read those dictionaries, so Init must have run before any lookup. ConsumptionSFXGroup pairs one
 * clip set with the world item datas it applies to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin {
  [Serializable]
  [CreateAssetMenu(menuName = "LanlaLin/MountInteractionAudioMatrix")]
  public class MouthInteractionAudioMatrix : ScriptableObject {
    [SerializeField]
    AudioClipsArray defaultBiteSFX;

    [SerializeField]
    AudioClipsArray defaultDrinkingSFX;

    [SerializeField]
    List<ConsumptionSFXGroup> biteSFXGroups;
    [SerializeField]
    List<ConsumptionSFXGroup> drinkingSFXGroups;

    /// <summary>
    /// Built by Init and null until it runs.
    /// </summary>
    Dictionary<WorldItemData, ConsumptionSFXGroup> biteSFXGroupsQuicklookup;
    Dictionary<WorldItemData, ConsumptionSFXGroup> drinkingSFXGroupsQuicklookup;

    /// <summary>
    /// Falls back to the default bite clips for any item not listed in a group.
    /// </summary>
    public AudioClip GetBiteAudioClip(WorldItemData worldItemData) {

      if (biteSFXGroupsQuicklookup.ContainsKey(worldItemData)) {
        return biteSFXGroupsQuicklookup[worldItemData].GetRandomAudioClip();
      }

      return defaultBiteSFX.GetRandomAudioClip();
    }

    public AudioClip GetDrinkingAudioClip(WorldItemData worldItemData) {

      if (drinkingSFXGroupsQuicklookup.ContainsKey(worldItemData)) {
        return drinkingSFXGroupsQuicklookup[worldItemData].GetRandomAudioClip();
      }

      return defaultDrinkingSFX.GetRandomAudioClip();
    }

    private void OnEnable() {
      Init();
    }

    public void Init() {
      biteSFXGroupsQuicklookup = new Dictionary<WorldItemData, ConsumptionSFXGroup>();
      // When a world item data appears in several groups, the first group in list order keeps it
      // and later ones are only logged. Null entries are skipped with a warning.
      for (int i = 0; i < biteSFXGroups.Count; i++) {
        for (int gg = 0; gg < biteSFXGroups[i].WorldItemDatas.Count; gg++) {
          WorldItemData currWid = biteSFXGroups[i].WorldItemDatas[gg];

          if (currWid != null) {
            if (!biteSFXGroupsQuicklookup.ContainsKey(currWid)) {
              biteSFXGroupsQuicklookup.Add(currWid, biteSFXGroups[i]);
            } else {
              Debug.Log("Duplicate worlditemdata in more than one bite sfx groups:" + currWid);
            }
          } else {
            Debug.LogWarning("Missing world item data in biteSFXGroup");
          }
        }

      }

      // The drinking lookup is rebuilt the same way, separately from the bite lookup.
      drinkingSFXGroupsQuicklookup = new Dictionary<WorldItemData, ConsumptionSFXGroup>();
      for (int i = 0; i < drinkingSFXGroups.Count; i++) {
        for (int gg = 0; gg < drinkingSFXGroups[i].WorldItemDatas.Count; gg++) {
          WorldItemData currWid = drinkingSFXGroups[i].WorldItemDatas[gg];

          if (currWid != null) {
            if (!drinkingSFXGroupsQuicklookup.ContainsKey(currWid)) {
              drinkingSFXGroupsQuicklookup.Add(currWid, drinkingSFXGroups[i]);
            } else {
              Debug.Log("Duplicate worlditemdata in more than one drinking sfx groups:" + currWid);
            }
          } else {
            Debug.LogWarning("Missing world item data in drinkingSFXGroup");
          }
        }
      }
    }
  }

  [Serializable]
  public class ConsumptionSFXGroup {
    [SerializeField]
    AudioClipsArray audioClipsArray = new AudioClipsArray();

    [SerializeField]
    List<WorldItemData> worldItemDatas = new List<WorldItemData>();

    public List<WorldItemData> WorldItemDatas {  get { return worldItemDatas; } }

    /// <summary>
    /// Hands random selection off to the group's clip array.
    /// </summary>
    public AudioClip GetRandomAudioClip() {
      return audioClipsArray.GetRandomAudioClip();
    }
  }
}
