/*
 * Specializes the generic rigidbody enter/exit trigger so it collects BlowableItem components.
 */
using UnityEngine;

public class BlowableItemRigidbodyEnterExitTriggerEvents : LanlaLin.GenericItemRigidbodyEnterExitTriggerEvents<BlowableItem> {
}
