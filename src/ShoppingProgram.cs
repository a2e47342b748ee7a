/*
 * Runs a shop screen on an in-game computer with catalogue, cart and checkout pages, switched by
 * the GoTo methods and backed by a ShoppingWebServer looked up by address in Start. The catalogue
 * is rebuilt from the server whenever its listing changes, and each catalogue box's add button
 * adds the product, opens checkout and places the order in one click. _cartItems holds one entry
 * per unit and _cartItemBoxes one box per distinct product; every add or remove refreshes the
 * counter badge, total and add-button enablement. Checkout follows the returned tracker through a
 * coroutine, and Update falls back to the catalogue after an idle period.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LanlaLin;
using LanlaLin.Computer;

public class ShoppingProgram : ComputerProgram
{
    #region Inspector Fields

    /// <summary>
    /// Cap on units in the cart. Reaching it disables every catalogue add button until a removal or
    /// emptying re-enables them.
    /// </summary>
    public const int MAX_CART_ITEMS = 5;
    /// <summary>
    /// Seconds without mouse input on the checkout page before Update returns to the catalogue.
    /// </summary>
    public const float MAX_CHECKOUT_IDLE_TIME = 120.0f;

    [SerializeField] private string _serverAddress;
    [SerializeField] private string _customerId;

    [SerializeField] private GameObject _cataloguePage;
    [SerializeField] private GameObject _cartPage;
    [SerializeField] private GameObject _checkoutPage;

    [SerializeField] private GameObject _cartControls;
    [SerializeField] private ComputerClickable _cartButton;
    [SerializeField] private ComputerClickable _backButton;
    [SerializeField] private ComputerClickable _checkoutButton;
    [SerializeField] private ComputerClickable _emptyCartButton;
    [SerializeField] private Animation _itemCounterAnim;
    [SerializeField] private Text _itemCounterText;
    [SerializeField] private Text _totalText;
    [SerializeField] private Text _chargedText;
    [SerializeField] private Text _cardNumberText;
    [SerializeField] private Text _cardHolderNameText;
    [SerializeField] private Text _trackingStatusText;
    [SerializeField] private Text _trackingCodeText;
    [SerializeField] private Image _trackingBarImage;
    [SerializeField] private Sprite[] _trackingProgressSprites;
    [SerializeField] private string[] _trackingStatusStrings;

    [SerializeField] private GridLayoutGroup _catalogueGrid;
    [SerializeField] private GridLayoutGroup _cartGrid;
    [SerializeField] private GridLayoutGroup _recommendationsGrid;
    [SerializeField] private GameObject _cartEmptyMessage;

    [SerializeField] private ComputerScrollBar _scrollBar;

    [SerializeField] private ShoppingCatalogueItemBox _catalogueItemBoxPrefab;
    [SerializeField] private ShoppingCartItemBox _cartItemBoxPrefab;

    #endregion

    #region Fields

    private ShoppingWebServer _server;
    /// <summary>
    /// Idle seconds accumulated on the checkout page; zeroed by GoToCheckout and by any mouse press
    /// or move.
    /// </summary>
    private float _checkoutTime;

    private List<ShoppingCatalogueItemBox> _catalogueItemBoxes = new List<ShoppingCatalogueItemBox>();
    /// <summary>
    /// One box per distinct product showing its quantity. An entry is added with the first unit and
    /// removed with the last.
    /// </summary>
    private Dictionary<ShoppingProduct, ShoppingCartItemBox> _cartItemBoxes = new Dictionary<ShoppingProduct, ShoppingCartItemBox>();
    /// <summary>
    /// One entry per unit, so duplicates repeat; a product's quantity is a count over this list.
    /// </summary>
    private List<ShoppingProduct> _cartItems = new List<ShoppingProduct>();

    #endregion

    #region Methods

    protected override void OnEnable()
    {
        base.OnEnable();
        // Handlers live only while the component is enabled, and OnDisable removes the same set.
        _cartButton.Clicked += OnCartButtonClicked;
        _backButton.Clicked += OnBackButtonClicked;
        _checkoutButton.Clicked += OnCheckoutButtonClicked;
        _emptyCartButton.Clicked += OnEmptyCartButtonClicked;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        _cartButton.Clicked -= OnCartButtonClicked;
        _backButton.Clicked -= OnBackButtonClicked;
        _checkoutButton.Clicked -= OnCheckoutButtonClicked;
        _emptyCartButton.Clicked -= OnEmptyCartButtonClicked;
    }

    protected override void Start()
    {
        base.Start();
        _server = Computer.Network.GetWebServer<ShoppingWebServer>(_serverAddress);
        // This subscription outlives disabling and is dropped only in OnDestroy, so listing
        // changes still rebuild the catalogue of a disabled program.
        _server.ProductListingUpdated += OnServerProductListingUpdated;
        PopulateCatalogue(_server.AvailableProducts);
        GoToCatalogue();
    }

    private void OnDestroy()
    {
        if (_server != null)
        {
            _server.ProductListingUpdated -= OnServerProductListingUpdated;
        }
    }

    private void Update()
    {
        // The timer runs only while checkout is visible; 120 seconds without a mouse event sends
        // the screen back to the catalogue.
        if (_checkoutPage.activeSelf)
        {
            _checkoutTime += Time.deltaTime;
            if (_checkoutTime >= MAX_CHECKOUT_IDLE_TIME)
            {
                _checkoutTime = 0f;
                GoToCatalogue();
            }
        }
    }

    private void ReflectCustomerInfo()
    {
        // FindCustomer returns null for an unknown ID, so _customerId must name a customer on the
        // server.
        ShoppingCustomer customer = _server.FindCustomer(_customerId);
        _cardNumberText.text = customer.CreditCard.MaskedNumber;
        _cardHolderNameText.text = customer.CreditCard.HolderName;
    }

    private void PopulateCatalogue(ShoppingProduct[] availableProducts)
    {
        // Old boxes are destroyed first so that repeated rebuilds do not stack duplicates in the
        // grid.
        if (_catalogueItemBoxes.Count > 0)
        {
            foreach (ShoppingCatalogueItemBox currentShoppingCatalogueBox in _catalogueItemBoxes)
            {
                Destroy(currentShoppingCatalogueBox.gameObject);
            }
            _catalogueItemBoxes.Clear();
        }

        for (int i = 0; i < _server.AvailableProducts.Length; ++i)
        {
            ShoppingProduct product = _server.AvailableProducts[i];
            ShoppingCatalogueItemBox itemBox = Instantiate(_catalogueItemBoxPrefab);
            itemBox.name = _catalogueItemBoxPrefab.name;
            // Parenting without keeping world position, then resetting the local transform, seats
            // the box at the grid's own scale and orientation.
            itemBox.transform.SetParent(_catalogueGrid.transform, false);
            itemBox.transform.localPosition = Vector3.zero;
            itemBox.transform.localRotation = Quaternion.identity;
            itemBox.transform.localScale = Vector3.one;
            itemBox.SetProductInfo(product);
            // The handler captures the loop-local product, so each box buys its own product: it
            // adds it to the cart, shows checkout and places the order.
            itemBox.AddButton.Clicked += delegate { AddToCart(product); GoToCheckout(); PerformCheckout(); };
            _catalogueItemBoxes.Add(itemBox);
        }

        _scrollBar.Rebuild();
    }

    private void GoToCatalogue()
    {
        _cataloguePage.SetActive(true);
        _cartPage.SetActive(false);
        _cartControls.SetActive(false);
        _checkoutPage.SetActive(false);
        _cartButton.enabled = true;
        _backButton.gameObject.SetActive(false);
        _scrollBar.gameObject.SetActive(true);
        _scrollBar.SetScrollContent(_cataloguePage.transform as RectTransform);
    }

    private void GoToCart()
    {
        _cataloguePage.SetActive(false);
        _cartPage.SetActive(true);
        _checkoutPage.SetActive(false);
        _cartButton.enabled = false;
        _backButton.gameObject.SetActive(true);
        _scrollBar.gameObject.SetActive(true);
        _scrollBar.SetScrollContent(_cartPage.transform as RectTransform);

        // With items, the cart grid and checkout controls show. An empty cart instead shows the
        // empty message and recommendations through ReflectEmptyCart.
        if (_cartItems.Count > 0)
        {
            _cartControls.SetActive(true);
            _cartGrid.gameObject.SetActive(true);
            _cartEmptyMessage.SetActive(false);
            _recommendationsGrid.gameObject.SetActive(false);
        }
        else
        {
            ReflectEmptyCart();
        }
    }

    private void GoToCheckout()
    {
        _cataloguePage.SetActive(false);
        _cartPage.SetActive(false);
        _cartControls.SetActive(false);
        _checkoutPage.SetActive(true);
        _cartButton.enabled = false;
        _backButton.gameObject.SetActive(false);
        _scrollBar.gameObject.SetActive(false);
        // Checkout has no scrolling, so the bar is hidden and given no content.
        _scrollBar.SetScrollContent(null);

        // The tracker display starts at stage 0. Indices 0 to 2 are used, so both arrays need at
        // least three entries.
        _trackingStatusText.text = _trackingStatusStrings[0];
        _trackingBarImage.sprite = _trackingProgressSprites[0];
        ReflectCustomerInfo();

        // Each entry into checkout restarts the idle countdown.
        _checkoutTime = 0f;
    }

    private void AddToCart(ShoppingProduct product)
    {
        _cartItems.Add(product);

        ShoppingCartItemBox itemBox = null;
        // Only the first unit of a product creates its box; later units reuse it.
        if (!_cartItemBoxes.TryGetValue(product, out itemBox))
        {
            itemBox = Instantiate(_cartItemBoxPrefab);
            itemBox.name = _cartItemBoxPrefab.name;
            itemBox.transform.SetParent(_cartGrid.transform, false);
            itemBox.transform.localPosition = Vector3.zero;
            itemBox.transform.localRotation = Quaternion.identity;
            itemBox.transform.localScale = Vector3.one;
            itemBox.SetProductInfo(product);
            itemBox.RemoveButton.Clicked += delegate { RemoveFromCart(product); };
            _cartItemBoxes.Add(product, itemBox);
        }

        // Quantity is recounted from the list: with cart A, B, A, the box for A shows 2.
        itemBox.SetQuantity(_cartItems.Count(p => p == product));

        // The counter badge appears when the cart goes from empty to one unit.
        if (_cartItems.Count == 1)
        {
            _itemCounterAnim.gameObject.SetActive(true);
        }

        _itemCounterText.text = _cartItems.Count.ToString();
        // Stopping first restarts the animation from its beginning even if it is still playing.
        _itemCounterAnim.Stop();
        _itemCounterAnim.Play();

        if (_cartItems.Count == MAX_CART_ITEMS)
        {
            for (int i = 0; i < _catalogueItemBoxes.Count; ++i)
            {
                _catalogueItemBoxes[i].AddButton.enabled = false;
            }
        }

        // The total sums every unit's price: prices 10, 10 and 5 show "Total: 25".
        _totalText.text = "Total: " + _cartItems.Sum(item => item.Price);
        _scrollBar.Rebuild();

        WorldEventsManager.Instance.EventOccurredSingleItem(product.WorldItemData, "ADDED_TO_CART");
    }

    private void RemoveFromCart(ShoppingProduct product)
    {
        // List.Remove drops only the first matching unit.
        _cartItems.Remove(product);

        // The product must already have a box here, since the indexer throws for a missing key.
        ShoppingCartItemBox itemBox = _cartItemBoxes[product];
        int quantity = _cartItems.Count(p => p == product);
        if (quantity > 0)
        {
            itemBox.SetQuantity(quantity);
        }
        else
        {
            _cartItemBoxes.Remove(product);
            Destroy(itemBox.gameObject);
        }

        // After any removal every add button is re-enabled, undoing the cap lock set in AddToCart.
        for (int i = 0; i < _catalogueItemBoxes.Count; ++i)
        {
            _catalogueItemBoxes[i].AddButton.enabled = true;
        }

        if (_cartItems.Count > 0)
        {
            _itemCounterText.text = _cartItems.Count.ToString();
            _itemCounterAnim.Play();
        }
        else
        {
            ReflectEmptyCart();
        }

        _totalText.text = "Total: " + _cartItems.Sum(item => item.Price);
        _scrollBar.Rebuild();

        WorldEventsManager.Instance.EventOccurredSingleItem(product.WorldItemData, "REMOVED_FROM_CART");
    }

    /// <summary>
    /// Shared by RemoveFromCart and EmptyCart for the empty state. It only touches display objects,
    /// not _cartItems.
    /// </summary>
    private void ReflectEmptyCart()
    {
        _itemCounterAnim.gameObject.SetActive(false);
        _totalText.text = "Total: 0";
        _cartGrid.gameObject.SetActive(false);
        _cartControls.SetActive(false);
        _recommendationsGrid.gameObject.SetActive(true);
        _cartEmptyMessage.SetActive(true);
        _scrollBar.Rebuild();
    }

    private void EmptyCart()
    {
        // Both collections are cleared only after this loop, since changing the dictionary while
        // enumerating its Values would throw.
        foreach (ShoppingCartItemBox itemBox in _cartItemBoxes.Values)
        {
            Destroy(itemBox.gameObject);
        }

        for (int i = 0; i < _catalogueItemBoxes.Count; ++i)
        {
            _catalogueItemBoxes[i].AddButton.enabled = true;
        }

        _cartItems.Clear();
        _cartItemBoxes.Clear();
        ReflectEmptyCart();
    }

    private void PerformCheckout()
    {
        StartCoroutine(PerformCheckoutAsync());
    }

    private IEnumerator PerformCheckoutAsync()
    {
        // The charged amount is read before EmptyCart clears _cartItems below.
        _chargedText.text = _cartItems.Sum(item => item.Price) + " G charged to:";
        // ToArray hands the server its own array, so emptying the cart does not alter the order.
        ShipmentTracker tracker = _server.PlaceOrder(_customerId, _cartItems.ToArray());

        EmptyCart();

        _trackingCodeText.text = tracker.TrackingCode;
        _trackingStatusText.text = _trackingStatusStrings[0];
        _trackingBarImage.sprite = _trackingProgressSprites[0];
        // Polls once a frame while the server's DoShipmentAsync moves the status from Packaging to
        // InTransit and then to Delivered.
        while (tracker.Status == ShipmentStatus.Packaging)
        {
            yield return null;
        }

        _trackingStatusText.text = _trackingStatusStrings[1];
        _trackingBarImage.sprite = _trackingProgressSprites[1];
        while (tracker.Status == ShipmentStatus.InTransit)
        {
            yield return null;
        }

        _trackingStatusText.text = _trackingStatusStrings[2];
        _trackingBarImage.sprite = _trackingProgressSprites[2];

        // After delivery the back and cart buttons return, since GoToCheckout hid the back button
        // and disabled the cart button.
        _backButton.gameObject.SetActive(true);
        _cartButton.enabled = true;
    }

    /// <summary>
    /// Any press or move resets the idle timer on every page, but the timer only counts while
    /// checkout is shown.
    /// </summary>
    protected override void OnMouseDown(Vector2 cursorPos)
    {
        _checkoutTime = 0f;
    }

    protected override void OnMouseMove(Vector2 cursorPos)
    {
        _checkoutTime = 0f;
    }

    private void OnBackButtonClicked(ComputerClickable clickable)
    {
        GoToCatalogue();
    }

    private void OnCartButtonClicked(ComputerClickable clickable)
    {
        GoToCart();
    }

    private void OnCheckoutButtonClicked(ComputerClickable clickable)
    {
        // Same sequence as a catalogue box's add button, minus adding a product.
        GoToCheckout();
        PerformCheckout();
    }

    private void OnEmptyCartButtonClicked(ComputerClickable clickable)
    {
        EmptyCart();
    }

    /// <summary>
    /// Every listing change rebuilds the whole catalogue, discarding old boxes and their handlers.
    /// </summary>
    private void OnServerProductListingUpdated(ShoppingProduct[] availableProducts)
    {
        PopulateCatalogue(availableProducts);
    }

    #endregion
}
