/*
 * Five character body parts: head, both hands, chest and belly.
 */
using UnityEngine;

public enum CharacterPartID {
    Head,
    RightHand,
    LeftHand,
    Chest,
    Belly
}
