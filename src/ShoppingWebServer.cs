/*
 * Acts as the shop's web server: it holds products, customers and collections, changes product
 * availability and turns orders into tracked shipments. Availability changes raise
 * ProductListingUpdated with a freshly filtered product list; bulk changes silence the per-product
 * events and raise one at the end. PlaceOrder registers a tracker under a random code and starts a
 * coroutine that moves it through Packaging, InTransit and Delivered, after which the code is
 * dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using LanlaLin;
using LanlaLin.Computer;

public class ShoppingWebServer : WebServer
{
    #region Events

    /// <summary>
    /// Handlers receive a new AvailableProducts array built at raise time.
    /// </summary>
    public event ShoppingWebServerProductListingEventHandler ProductListingUpdated;

    #endregion

    #region Inspector Fields

    [SerializeField]
    private float _shipmentPackagingDuration;
    [SerializeField]
    private ShoppingProduct[] _products;
    [SerializeField]
    private ShoppingCustomer[] _customers;
    [SerializeField]
    private ShoppingProductCollection[] _productCollections;

    [SerializeField]
    private PackageDeliveryTeleportSystem _packageTeleportSystem;

    #endregion

    #region Fields

    private Dictionary<string, ShipmentTracker> _shipmentTrackersByCode = new Dictionary<string, ShipmentTracker>();
    private Dictionary<string, ShoppingCustomer> _customersById = new Dictionary<string, ShoppingCustomer>();

    #endregion

    #region Properties

    public ShoppingProduct[] AvailableProducts
    {
        get
        {
            // Builds a new filtered array on each read, in _products order.
            List<ShoppingProduct> available = new List<ShoppingProduct>();
            for (int i = 0; i < _products.Length; ++i)
            {
                if (_products[i].IsAvailable)
                {
                    available.Add(_products[i]);
                }
            }
            return available.ToArray();
        }
    }

    public ShoppingProduct[] AllProducts
    {
        // Returns the backing array itself, not a copy.
        get { return _products; }
    }

    public ShoppingProductCollection[] ProductCollections
    {
        get { return _productCollections; }
    }

    #endregion

    #region Methods

    protected override void Awake()
    {
        base.Awake();

        // Customer IDs must be unique and non-null, since Dictionary.Add throws otherwise.
        for (int i = 0; i < _customers.Length; ++i)
        {
            _customersById.Add(_customers[i].CustomerID, _customers[i]);
        }
    }

    public ShoppingProduct FindProduct(WorldItemData productItemData)
    {
        for (int i = 0; i < _products.Length; ++i)
        {
            // Compares by reference against each product's derived item data, and the first match
            // wins.
            if (_products[i].WorldItemData == productItemData)
            {
                return _products[i];
            }
        }
        return null;
    }

    public void SetProductAvailability(ShoppingProduct product, bool isAvailable, bool fireUpdateEvent = true)
    {
        product.IsAvailable = isAvailable;
        // Nothing is raised without subscribers, or when a bulk caller passes false.
        if (fireUpdateEvent && ProductListingUpdated != null)
        {
            ProductListingUpdated(AvailableProducts);
        }
    }

    public void SetProductAvailability(WorldItemData productItemData, bool isAvailable, bool fireUpdateEvent = true)
    {
        ShoppingProduct product = FindProduct(productItemData);
        // Item data with no matching product is ignored without error.
        if (product != null)
        {
            SetProductAvailability(product, isAvailable, fireUpdateEvent);
        }
    }

    public ShoppingProductCollection FindProductCollection(string collectionId)
    {
        for (int i = 0; i < _productCollections.Length; ++i)
        {
            if (_productCollections[i].CollectionID == collectionId)
            {
                return _productCollections[i];
            }
        }
        return null;
    }

    public void SetProductCollectionAvailability(ShoppingProductCollection collection, bool isAvailable)
    {
        for (int i = 0; i < collection.ProductItemDatas.Length; ++i)
        {
            // Per-product events are suppressed so subscribers see one rebuild for the whole
            // collection; item data with no product is skipped.
            SetProductAvailability(collection.ProductItemDatas[i], isAvailable, fireUpdateEvent: false);
        }

        if (ProductListingUpdated != null)
        {
            ProductListingUpdated(AvailableProducts);
        }
    }

    public void SetProductCollectionAvailability(string collectionId, bool isAvailable)
    {
        ShoppingProductCollection collection = FindProductCollection(collectionId);
        if (collection != null)
        {
            SetProductCollectionAvailability(collection, isAvailable);
        }
    }

    public void SetAllProductsAvailable()
    {
        for (int i = 0; i < _products.Length; ++i)
        {
            SetProductAvailability(_products[i], isAvailable: true, fireUpdateEvent: false);
        }

        if (ProductListingUpdated != null)
        {
            ProductListingUpdated(AvailableProducts);
        }
    }

    public ShoppingCustomer FindCustomer(string customerId)
    {
        // Linear search that returns null when absent, unlike the dictionary lookup in PlaceOrder.
        for (int i = 0; i < _customers.Length; ++i)
        {
            if (_customers[i].CustomerID == customerId)
            {
                return _customers[i];
            }
        }
        return null;
    }

    public ShipmentTracker PlaceOrder(string customerId, ShoppingProduct[] products)
    {
        // customerId must be known, because the dictionary indexer throws for a missing key.
        ShoppingCustomer customer = _customersById[customerId];
        ShipmentTracker tracker = new ShipmentTracker();
        tracker.TrackingCode = GenerateTrackingCode();
        // The tracker carries the products' prefabs, one per unit ordered.
        tracker.Items = products.Select(p => p.Prefab).ToArray();
        tracker.Destination = customer.Mailbox;
        // Codes must be unique among pending shipments, since Dictionary.Add rejects a duplicate
        // key.
        _shipmentTrackersByCode.Add(tracker.TrackingCode, tracker);

        StartCoroutine(DoShipmentAsync(tracker));
        return tracker;
    }

    private string GenerateTrackingCode()
    {
        // Random.Range with int bounds excludes the maximum, so each part is 0 to 9999,
        // zero-padded: 42 and 7 give GZ-0042-0007.
        return string.Format("GZ-{0:0000}-{1:0000}", Random.Range(0, 10000), Random.Range(0, 10000));
    }

    public ShipmentTracker GetShipmentTracker(string trackingCode)
    {
        ShipmentTracker tracker = null;
        // Null once the shipment is delivered, or for an unknown code.
        _shipmentTrackersByCode.TryGetValue(trackingCode, out tracker);
        return tracker;
    }

    private IEnumerator DoShipmentAsync(ShipmentTracker tracker)
    {
        tracker.Status = ShipmentStatus.Packaging;
        yield return new WaitForSeconds(_shipmentPackagingDuration);

        tracker.Status = ShipmentStatus.InTransit;
        // Status stays InTransit while the coroutine waits on the value DeliverItems returns.
        yield return _packageTeleportSystem.DeliverItems(tracker.Items);

        tracker.Status = ShipmentStatus.Delivered;
        // Removal only affects lookup by code; trackers already handed out keep reporting
        // Delivered.
        _shipmentTrackersByCode.Remove(tracker.TrackingCode);
    }

    #endregion
}
