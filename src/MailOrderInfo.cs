/*
 * Shipment stages with pinned values 0 to 2, and a callback that receives a product array.
 */
using UnityEngine;
using UnityEngine.UI;

public enum ShipmentStatus {
    Packaging = 0,
    InTransit = 1,
    Delivered = 2
}

public delegate void ShoppingWebServerProductListingEventHandler(ShoppingProduct[] availableProducts);
