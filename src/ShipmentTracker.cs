/*
 * Mutable record of one order's code, item prefabs, destination and status.
 */
using UnityEngine;

public class ShipmentTracker
{
    #region Fields

    public string TrackingCode;
    public GameObject[] Items;
    public Transform Destination;
    public ShipmentStatus Status;

    #endregion
}
