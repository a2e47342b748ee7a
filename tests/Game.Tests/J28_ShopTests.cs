/*
 * Exercises the shop program against a ShoppingWebServer with three products, one customer and a
 * delivery pad. Build() makes the server and pad first, then a computer running an OS that holds
 * only the shop, and turns it on. Tests click the shop's buttons through Click, which lays the
 * grids out before every click, and run Brain effects on the server module. Results are read from
 * page visibility, labels found by name, the catalogue boxes and the events list.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Computer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.J25Scene;

namespace Game.Tests
{
    public class J28_ShopTests : GameTest
    {
        static readonly Vector3 Screen = new Vector3(-20f, 0f, 600f);
        readonly List<string> events;
        /// <summary>
        /// Of the three products, PortalGun is made unavailable in Build(), so the catalogue starts
        /// with two boxes.
        /// </summary>
        readonly WorldItemData plumbus = JobScene.Asset<WorldItemData>("Plumbus"), seeds = JobScene.Asset<WorldItemData>("MegaSeeds"), gun = JobScene.Asset<WorldItemData>("PortalGun");
        ComputerController computer;
        ShoppingWebServer server;
        BrainControlledModule_ShoppingWebServer module;
        Transform delivery;

        public J28_ShopTests()
        {
            JobScene.UseTouchController(FirstScene.Create().Hands[0]);
            events = JobScene.Events();
        }

        static T Part<T>(string name, GameObject parent) where T : Component
        {
            return UI(name, parent, 0f, 0f).AddComponent<T>();
        }

        static ComputerClickable Button(string name, GameObject parent, float x, float y)
        {
            return UI(name, parent, x, y).AddComponent<ComputerClickable>();
        }

        // The grids' layout, which the engine would compute: their cells side by side.
        void Layout()
        {
            // The grid cells are placed side by side, 100 apart from x = -300; for example the
            // fourth cell (i = 3) sits at x = 0.
            foreach (GridLayoutGroup grid in Shop.GetComponentsInChildren<GridLayoutGroup>(true))
            {
                for (int i = 0; i < grid.transform.childCount; i++)
                {
                    grid.transform.GetChild(i).localPosition = new Vector3(-300f + 100f * i, 0f, 0f);
                }
            }
        }

        void Click(Component c)
        {
            // Laying out before every click also places cells the shop added since the last click.
            Layout();
            J25Scene.Click(computer, c);
        }

        // The shop program in the OS prefab: catalogue, cart and checkout pages, the cart controls, the tracking
        // texts and the scroll bar; catalogue boxes and cart rows come from their prefabs.
        GameObject OS()
        {
            GameObject prefabs = JobScene.Inactive("Prefabs");
            // The catalogue box and cart row are prefabs under the inactive Prefabs root; the shop
            // fills its grids with copies of them.
            GameObject box = UI("CatalogueBox", prefabs, 0f, 0f);
            Add<ShoppingCatalogueItemBox>(box, "_photo", Part<Image>("Photo", box), "_nameText", Part<Text>("Name", box), "_ratingBar", Part<Image>("RatingBar", box),
                "_ratingFill", Part<Image>("Fill", box), "_noRatingsText", Part<Text>("NoRatings", box), "_addbutton", Button("Add", box, 0f, -10f));
            GameObject row = UI("CartRow", prefabs, 0f, 0f);
            Add<ShoppingCartItemBox>(row, "_photo", Part<Image>("Photo", row), "_nameText", Part<Text>("Name", row), "_quantityText", Part<Text>("Quantity", row),
                "_removeButton", Button("Remove", row, 0f, -10f));

            GameObject os = UI("OS", prefabs, 0f, 0f);
            GameObject shop = UI("Shop", os, 0f, 0f);
            GameObject catalogue = UI("Catalogue", shop, 0f, 0f), cart = UI("Cart", shop, 0f, 0f), checkout = UI("Checkout", shop, 0f, 0f), controls = UI("CartControls", shop, 0f, 0f);
            GameObject bar = UI("ScrollBar", shop, 450f, 0f);
            ComputerScrollBar scroll = Add<ComputerScrollBar>(bar, "_viewport", UI("Viewport", shop, 0f, 0f).transform, "_handle", UI("Handle", bar, 0f, 0f).transform,
                "_upButton", Button("Up", bar, 0f, 200f), "_downButton", Button("Down", bar, 0f, -200f));
            // The server address and customer id must match the server's _address and its single
            // customer for the shop to charge "rick".
            Add<ShoppingProgram>(shop, "_serverAddress", "www.galactic-shop.com", "_customerId", "rick",
                "_cataloguePage", catalogue, "_cartPage", cart, "_checkoutPage", checkout, "_cartControls", controls,
                "_cartButton", Button("CartButton", shop, 400f, 450f), "_backButton", Button("BackButton", shop, -400f, 450f),
                "_checkoutButton", Button("CheckoutButton", controls, 300f, -400f), "_emptyCartButton", Button("EmptyButton", controls, 200f, -400f),
                "_itemCounterAnim", UI("Counter", shop, 420f, 470f).AddComponent<Animation>(), "_itemCounterText", Part<Text>("CounterText", shop),
                "_totalText", Part<Text>("Total", controls), "_chargedText", Part<Text>("Charged", checkout), "_cardNumberText", Part<Text>("Card", checkout),
                "_cardHolderNameText", Part<Text>("Holder", checkout), "_trackingStatusText", Part<Text>("Status", checkout), "_trackingCodeText", Part<Text>("Code", checkout),
                "_trackingBarImage", Part<Image>("TrackingBar", checkout), "_trackingProgressSprites", new[] { Sprite("Packed"), Sprite("Shipped"), Sprite("Arrived") },
                "_trackingStatusStrings", new[] { "Packaging", "In transit", "Delivered" },
                "_catalogueGrid", Part<GridLayoutGroup>("Grid", catalogue), "_cartGrid", Part<GridLayoutGroup>("Grid", cart), "_recommendationsGrid", Part<GridLayoutGroup>("Recommended", cart),
                "_cartEmptyMessage", UI("EmptyMessage", cart, 0f, 0f), "_scrollBar", scroll,
                "_catalogueItemBoxPrefab", box.GetComponent<ShoppingCatalogueItemBox>(), "_cartItemBoxPrefab", row.GetComponent<ShoppingCartItemBox>());
            return os;
        }

        static Sprite Sprite(string name)
        {
            return new Sprite { name = name };
        }

        static ShoppingProduct Product(WorldItemData data, float price, bool available, params int[] ratings)
        {
            // Each review is made with only a rating; an empty ratings list gives a product with
            // no reviews.
            return new ShoppingProduct { Prefab = Prefab(Item(data.name, Vector3.zero, data)), Price = price, IsAvailable = available, Photo = Sprite(data.name),
                Reviews = ratings.Select(r => new ShoppingProductReview { Rating = r }).ToList() };
        }

        // The shop's server in the scene, with its products, the customer and the delivery pad, and the computer
        // running the shop program.
        void Build()
        {
            // The pad moves delivered packages to the DeliveryLocation point, which the first test
            // compares against.
            GameObject pad = JobScene.Inactive("DeliveryPad");
            delivery = Child(null, "DeliveryLocation", new Vector3(-20f, 1f, -2f)).transform;
            Add<PackageDeliveryTeleportSystem>(pad, "deliveryLocation", delivery, "wireframeMaterial", Mat("Wireframe"));
            pad.SetActive(true);
            GameObject serverGo = JobScene.Inactive("ShopServer");
            // Orders stay in packaging for 2 seconds; the plumbus has ratings 3 and 4, the seeds
            // none and the gun one rating of 4 but is unavailable.
            server = Add<ShoppingWebServer>(serverGo, "_address", "www.galactic-shop.com", "_shipmentPackagingDuration", 2f, "_packageTeleportSystem", pad.GetComponent<PackageDeliveryTeleportSystem>(),
                "_products", new[] { Product(plumbus, 10f, true, 3, 4), Product(seeds, 25f, true), Product(gun, 99f, false, 4) },
                "_customers", new[] { new ShoppingCustomer { CustomerID = "rick", CreditCard = new CreditCardInfo { HolderName = "Rick Sanchez", Number = "1234-5678-9012-3456" } } },
                "_productCollections", new[] { new ShoppingProductCollection { CollectionID = "weapons", ProductItemDatas = new[] { gun } } });
            module = Add<BrainControlledModule_ShoppingWebServer>(serverGo, "shoppingWebServer", server);
            serverGo.SetActive(true);

            GameObject tower = JobScene.Inactive("Computer");
            computer = Computer(tower, Screen, OS());
            tower.SetActive(true);
            // The computer is turned on with true and given two frames, so the catalogue is
            // showing when a test starts.
            computer.TurnOn(true);
            EngineLoop.RunFrames(2);
        }

        ShoppingProgram Shop
        {
            // Looked up on each use, so it follows the shop in whatever state the computer
            // currently runs.
            get { return computer.GetComponentInChildren<ShoppingProgram>(); }
        }

        Text Label(string name)
        {
            return Shop.GetComponentsInChildren<Text>(true).First(t => t.name == name);
        }

        ShoppingCatalogueItemBox[] Boxes
        {
            get { return Shop.GetComponentsInChildren<ShoppingCatalogueItemBox>(); }
        }

        ShoppingCatalogueItemBox Box(WorldItemData data)
        {
            // Finds the box whose Name text equals the item's full name; First throws when that
            // product is not listed.
            return Boxes.First(b => b.GetComponentsInChildren<Text>(true).First(t => t.name == "Name").text == data.ItemFullName);
        }

        bool Showing(string page)
        {
            // Reads activeSelf of the named child page, so it reports that page's own switch, not
            // whether the shop is visible.
            return Shop.transform.Find(page).gameObject.activeSelf;
        }

        [Fact]
        public void OrderingFromTheCatalogueChargesTheCardAndDeliversTheProductToThePad()
        {
            Build();
            Assert.Equal(2, Boxes.Length);
            Assert.True(Showing("Catalogue"));

            // Adding from the catalogue checks out at once: the cart event fires and the checkout
            // page shows the charge, the card masked to its last four digits and a tracking code.
            Click(Box(plumbus).AddButton);

            Assert.Contains("Plumbus ADDED_TO_CART", events);
            Assert.True(Showing("Checkout"));
            Assert.Equal("10 G charged to:", Label("Charged").text);
            Assert.Equal("****-****-****-3456", Label("Card").text);
            Assert.Equal("Rick Sanchez", Label("Holder").text);
            Assert.Matches(@"^GZ-\d{4}-\d{4}$", Label("Code").text);
            Assert.Equal("Packaging", Label("Status").text);
            // The back button is hidden while the order is still being packaged.
            Assert.False(Shop.transform.Find("BackButton").gameObject.activeSelf);

            // After the 2-second packaging the status reads "In transit"; by 2.5 s later it reads
            // "Delivered" with the Arrived sprite and the plumbus sits at the delivery location.
            EngineLoop.RunSeconds(2.1f);
            Assert.Equal("In transit", Label("Status").text);
            EngineLoop.RunSeconds(2.5f);
            Assert.Equal("Delivered", Label("Status").text);
            Assert.Equal("Arrived", Shop.GetComponentsInChildren<Image>(true).First(i => i.name == "TrackingBar").sprite.name);
            WorldItem delivered = Object.FindObjectsOfType<WorldItem>().Single(w => w.Data == plumbus);
            Assert.Equal(delivery.position, delivered.transform.position);

            // Once delivered the back button returns to the catalogue.
            Click(Shop.transform.Find("BackButton"));
            Assert.True(Showing("Catalogue"));
        }
    
        [Fact]
        public void ABoxShowsTheAverageRatingOrHidesTheBarWhenThereAreNoReviews()
        {
            Build();
            Transform rated = Box(plumbus).transform, unrated = Box(seeds).transform;

            Assert.True(rated.Find("RatingBar").gameObject.activeSelf);
            // The average of ratings 3 and 4 is 3.5, and the expected fill 0.875 equals 3.5 / 4.
            Assert.Equal(0.875f, rated.Find("Fill").GetComponent<Image>().fillAmount);
            Assert.False(unrated.Find("RatingBar").gameObject.activeSelf);
            Assert.True(unrated.Find("NoRatings").gameObject.activeSelf);
            Assert.Equal("MegaSeeds", unrated.GetComponentsInChildren<Image>().First(i => i.name == "Photo").sprite.name);
        }

        [Fact]
        public void AFullCartDisablesEveryAddButtonUntilSomethingIsRemoved()
        {
            Build();
            ShoppingProduct[] products = server.AvailableProducts;
            // A catalogue click checks the cart out at once, so the cart is filled the way its own code adds to it.
            System.Reflection.MethodInfo addToCart = typeof(ShoppingProgram).GetMethod("AddToCart", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // Three plumbuses and one seed pack make four items, leaving every add button enabled;
            // a fifth item disables all of them.
            foreach (int i in new[] { 0, 0, 0, 1 })
            {
                addToCart.Invoke(Shop, new object[] { products[i] });
            }
            Assert.All(Boxes, b => Assert.True(b.AddButton.enabled));
            addToCart.Invoke(Shop, new object[] { products[1] });
            Assert.All(Boxes, b => Assert.False(b.AddButton.enabled));

            Click(Shop.transform.Find("CartButton"));
            Assert.True(Showing("Cart"));
            // The total is 3 × 10 + 2 × 25 = 80, and the rows list plumbus first as X3, then seeds
            // as X2.
            Assert.Equal("Total: 80", Label("Total").text);
            ShoppingCartItemBox[] rows = Shop.GetComponentsInChildren<ShoppingCartItemBox>();
            Assert.Equal(new[] { "X3", "X2" }, rows.Select(r => r.GetComponentsInChildren<Text>().First(t => t.name == "Quantity").text));
            // Removing one plumbus drops its row to X2 and re-enables the add buttons.
            Click(rows[0].RemoveButton);
            Assert.Contains("Plumbus REMOVED_FROM_CART", events);
            Assert.Equal("X2", rows[0].GetComponentsInChildren<Text>().First(t => t.name == "Quantity").text);
            Assert.All(Boxes, b => Assert.True(b.AddButton.enabled));

            // Emptying the cart zeroes the total, shows the empty message and hides the cart
            // controls.
            Click(Shop.transform.Find("CartControls/EmptyButton"));
            Assert.Equal("Total: 0", Label("Total").text);
            Assert.True(Shop.transform.Find("Cart/EmptyMessage").gameObject.activeSelf);
            Assert.False(Shop.transform.Find("CartControls").gameObject.activeSelf);
        }

        [Fact]
        public void AnIdleCheckoutReturnsToTheCatalogueAndMovingTheMouseKeepsItOpen()
        {
            Build();
            Click(Box(seeds).AddButton);
            // 100 idle seconds leave checkout open; moving the mouse restarts the wait, so 100
            // more seconds still show checkout, and the return to the catalogue happens within 21
            // seconds after that.
            EngineLoop.RunSeconds(100f);
            J25Scene.MoveMouse(computer, false, new Vector2(10f, 10f));
            EngineLoop.RunSeconds(100f);
            Assert.True(Showing("Checkout"));

            EngineLoop.RunSeconds(21f);
            Assert.True(Showing("Catalogue"));
        }

        [Fact]
        public void BrainEffectsChangeWhichProductsTheCatalogueLists()
        {
            Build();
            // Making the gun available adds a third box.
            JobScene.EffectRun shown = JobScene.RunEffect(module, "SetProductAvailability", gun, true);
            EngineLoop.RunFrames(2);
            Assert.True(shown.Completed);
            Assert.Equal(3, Boxes.Length);

            // Hiding the "weapons" collection removes the gun again, leaving the other two in
            // their original order; SetAllProductsAvailable brings all three back.
            JobScene.RunEffect(module, "SetProductCollectionAvailability", "weapons", false);
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "Plumbus", "MegaSeeds" }, Boxes.Select(b => b.GetComponentsInChildren<Text>().First(t => t.name == "Name").text));

            JobScene.RunEffect(module, "SetAllProductsAvailable");
            EngineLoop.RunFrames(2);
            Assert.Equal(3, Boxes.Length);
        }
    }
}
