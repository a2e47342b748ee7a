/*
 * When its EdibleItem is fully consumed by a mouth whose head belongs to one of the listed world
 * items, turns off player invincibility and fades to the "LivingRoom" scene over one second.
 */
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class MenuWhenEaten : MonoBehaviour {

  private EdibleItem edibleItem;
  [SerializeField] private List<WorldItemData> validMouthWorldItems;

  private void OnEnable() {
    edibleItem = GetComponent<EdibleItem>();
    if (edibleItem != null) {
        edibleItem.OnFullyConsumed += OnFullyConsumed;
    }
  }

  private void OnDisable() {
    if (edibleItem != null) {
        edibleItem.OnFullyConsumed -= OnFullyConsumed;
    }
  }

  private void OnFullyConsumed(EdibleItem item, MouthController mouthController) {
    if (validMouthWorldItems.Contains(mouthController.HeadController.WorldItem.Data)) {

      // Unsubscribing first means a second consumption cannot start the scene load again.
      edibleItem.OnFullyConsumed -= OnFullyConsumed;
      edibleItem = null;
      DeathController.Instance.PlayerInvincible = false;

      GlobalStorage.Instance.FadeAndLoadScene("LivingRoom", 1.0f);

    }
  }

}
