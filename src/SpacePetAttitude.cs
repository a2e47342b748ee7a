/*
 * Six pet attitudes, valued from Fetch at 0 to Medicate at 5.
 */
using UnityEngine;
using UnityEngine.UI;
using LanlaLin;

public enum SpacePetAttitude {
	Fetch,
	Eat,
	Drink,
	Flee,
	Attack,
	Medicate
}
