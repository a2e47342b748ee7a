/*
 * Two object music kinds: Pickupable (0) and Attachable (1).
 */
using UnityEngine;

public enum ObjectMusicType {
    Pickupable,
    Attachable
}
