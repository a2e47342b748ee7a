/*
 * Bundle of optional item changes; Clear resets scale to one, color to white, color off.
 */
using UnityEngine;


public struct ItemMods
{
    public bool colorModActive;
    public Color colorModTarget;

    public Vector3 scaleMod;

    public void Clear()
    {
        scaleMod = Vector3.one;
        colorModTarget = Color.white;
        colorModActive = false;
    }
}
