/*
 * Hands the find-a-part prefab to its base class. Once an instance exists, Init passes the
 * inspector's band settings, serial number and optional data on to it. FindAPartNodeSettings
 * describes one band: whether it is on and its colour. By default it is off and blue.
 */
using LanlaLin;
using System;
using UnityEngine;

public class FindAPartSpawner : MonoBehaviourPrefabIniter
{
	[SerializeField]
	private FindAPartController prefab;
	[SerializeField]
	private FindAPartNodeSettings[] settings;
	[SerializeField]
	private WorldItemData optionalSwapWID;
	[SerializeField]
	private string serialNumber = "000";

	override public MonoBehaviour GetPrefab()
	{
		return prefab;
	}

	override public void Init(MonoBehaviour spawnedPrefab)
	{
		(spawnedPrefab as FindAPartController).InitializeFindAPart(settings, serialNumber, optionalSwapWID);
	}
}

[Serializable]
public class FindAPartNodeSettings
{
	public bool nodeActive = false;
	public FindAPartController.FindAPartNodeColor nodeColor = FindAPartController.FindAPartNodeColor.Blue;
}
