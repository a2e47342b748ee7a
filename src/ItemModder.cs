/*
 * Applies an ItemMods value to the object; only the color part is used, tinting each assigned
 * renderer.
 */
using UnityEngine;

public class ItemModder : MonoBehaviour {

	[SerializeField]
	private MeshRenderer[] renders = null;

    [SerializeField]
    Rigidbody rigidbodyToMod;

    public Rigidbody RigidbodyToMod
    {
        get { return rigidbodyToMod; }
        set { rigidbodyToMod = value; }
    }

    public void ApplyMod(ItemMods newMod)
    {
        if(newMod.colorModActive)
        {
            ColorMod(newMod.colorModTarget);
        }
    }
	
	private void ColorMod(Color col)
	{
        if (renders.Length == 0) return;

		for(int i=0;i<renders.Length;++i)
		{
			if(renders[i] != null)
			{
				// Reading material gives each renderer its own material instance, so the tint
				// doesn't spread to others sharing it.
				renders[i].material.color = col;
			}
		}
	}
}
