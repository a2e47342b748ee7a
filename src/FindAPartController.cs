/*
 * Sets up a spawned find-a-part item. Each active band gets the mesh mapped to its colour, and
 * each inactive band is hidden. It can then override the item's world data and sets the serial
 * text. If the number of settings does not match the number of bands, it logs a warning and
 * changes nothing, not even the data or the text.
 */
using System;
using UnityEngine;
using TMPro;
using LanlaLin;

public class FindAPartController : MonoBehaviour
{
	public enum FindAPartNodeColor
	{
		Red,
		Blue,
		Green,
		Yellow
	}

	[Serializable]
	private class FindAPartBand
	{
		public GameObject toggleActive;
		public MeshFilter colorSwapMesh;

		public FindAPartBand(GameObject toggle, MeshFilter filter)
		{
			toggleActive = toggle;
			colorSwapMesh = filter;
		}
	}

	[Serializable]
	private class ColorMeshMatch
	{
		public FindAPartNodeColor color;
		public Mesh mesh;

		public ColorMeshMatch(FindAPartNodeColor nodeColor, Mesh nodeMesh)
		{
			color = nodeColor;
			mesh = nodeMesh;
		}
	}

	[SerializeField]
	private FindAPartBand[] bands;
	[SerializeField]
	private TextMeshPro serialNumText;

	[SerializeField]
	private ColorMeshMatch[] colorMaterialMatches;

	[SerializeField]
	private WorldItem myWorldItem;

	public void InitializeFindAPart(FindAPartNodeSettings[] settings, string serialNum, WorldItemData wid)
	{
		if (settings.Length != bands.Length)
		{
			Debug.LogWarning("The FindAPart " + name + " is set up incorrectly. Make sure the number of band settings matches the number of bands (" + bands.Length + ")");
			return;
		}

		for (int i = 0; i < bands.Length; i++)
		{
			if (settings[i].nodeActive)
			{
				// Active bands are not re-enabled here. Only inactive bands are switched off.
				bands[i].colorSwapMesh.mesh = GetMeshByColor(settings[i].nodeColor);
			}
			else
			{
				bands[i].toggleActive.SetActive(false);
			}
		}
		if (wid != null)
		{
			myWorldItem.ManualSetData(wid);
		}
		serialNumText.text = serialNum;
	}

	/// <summary>
	/// A linear search that returns the first matching entry. A colour with no entry returns null,
	/// and that null is then assigned to the band's mesh.
	/// </summary>
	private Mesh GetMeshByColor(FindAPartNodeColor color)
	{
		for (int i = 0; i < colorMaterialMatches.Length; i++)
		{
			if (color == colorMaterialMatches[i].color)
			{
				return colorMaterialMatches[i].mesh;
			}
		}
		return null;
	}
}
