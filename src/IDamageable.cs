/*
 * Contract for anything that takes damage at a world point, with an optional instigator.
 */
using UnityEngine;

public interface IDamageable {
	void Hit (float damage, Vector3 hitPoint, DamageInstigator instigator=null);
}
