/*
 * Each time it is enabled, gives the renderer's second material a random color from
 * possibleColors.
 */
using UnityEngine;

public class VehicleColorRandomizer : MonoBehaviour
{
    [SerializeField]
    private Color[] possibleColors;

    [SerializeField]
    private Renderer carRenderer;

    private void OnEnable()
    {
        carRenderer.materials[1].color = possibleColors[Random.Range(0, possibleColors.Length)];
    }
}
