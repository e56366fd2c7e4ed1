/*
 * Keeps the shop's product catalogue and drives in-app purchases from the pricing request through
 * to reward delivery. A static configuration, seeded with defaults and replaceable from JSON,
 * lists every known product. A subclass requests prices for those identifiers and reports back
 * through OnProductsPricingReceived or OnProductsPricingRequestFailed. The received pricing is
 * matched against the configuration to rebuild the shop list and the two special offers, but only
 * outside an active game; otherwise the rebuild is retried every ten seconds. Purchases go through
 * the subclass's DoMakePurchase. DeliverProduct records the transaction id and grants the reward
 * only when that recording succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public abstract class InAppPurchasesManager
{
    /// <summary>
    /// Shared by every manager instance and by the static UpdateConfiguration and
    /// SerializeConfiguration, so a configuration update affects whichever manager is current.
    /// </summary>
    private static readonly Configuration Config = new Configuration();

    /// <summary>
    /// Rebuilt from scratch by RefreshProductsInShop. It holds only configured products that
    /// received pricing and are CoinDoubler, BasicPurchase or ExtraWings, in dictionary enumeration
    /// order, except that ExtraWings may be moved to the front.
    /// </summary>
    public readonly List<ProductData> productsInShop = new List<ProductData>();
    /// <summary>
    /// Null until the first pricing response arrives, then replaced wholesale by each response, so
    /// products are always matched against the latest list.
    /// </summary>
    private List<ProductPricing> productPricings;
    /// <summary>
    /// Set while a pricing request is outstanding so repeat calls to RequestPricingFromAppStore
    /// return early. Both the success callback and the failure callback clear it.
    /// </summary>
    private bool waitingForNewPricing;

    /// <summary>
    /// Limits the error log to the first failed pricing request. Nothing here clears it, so later
    /// failures retry without logging.
    /// </summary>
    private bool pricingRequestFailureReported;

    /// <summary>
    /// Set by Purchase just before DoMakePurchase, and blocks further purchases while true. Nothing
    /// in this class clears it, so clearing is left to subclasses.
    /// </summary>
    protected bool localPurchaseInProgress;

    /// <summary>
    /// Are In-App Purchases possible? (Platform-specific.)
    /// </summary>
    public bool CanMakePayments { get; protected set; }

    /// <summary>
    /// Is a purchase - local or validation - in progress?
    /// </summary>
    public bool PurchaseInProgress
    {
        get { return this.localPurchaseInProgress || this.IsValidatingPurchase; }
    }

    /// <summary>
    /// Is there exists a pending transaction to be validated?
    /// </summary>
    public bool IsValidatingPurchase { get; protected set; }

    /// <summary>
    /// Are shop products configured for display?
    /// </summary>
    public bool ShopProductsAvailable
    {
        get { return this.productsInShop.Count > 0; }
    }

    /// <summary>
    /// Offer available only for a new user
    /// </summary>
    public ProductData NewUserOfferProduct { get; private set; }

    /// <summary>
    /// Offer for refilling wings that can be purchased when lost all wings
    /// </summary>
    public ProductData WingsRefillProduct { get; private set; }

    /// <summary>
    /// True only after a pricing response with at least one entry. An empty response counts as no
    /// pricing, so UpdateProducts keeps rescheduling itself.
    /// </summary>
    protected bool PricingAvailable
    {
        get { return this.productPricings != null && this.productPricings.Count > 0; }
    }

    public virtual void Initialize()
    {
    }

    public virtual void Clear()
    {
    }

    /// <summary>
    /// Failed validation is reported to both analytics before the subclass finishes the
    /// transaction. PerformPendingValidation is called only after FinishPendingTransaction has run.
    /// </summary>
    public void TransactionValidationCompleted([NotNull] string transactionId, [NotNull] string productId,
        bool validationSuccessful)
    {
        if (SingletonManager.debug)
        {
            Debug.Log("Completed validation for transaction: " + transactionId +
                      " product:" + productId + ". Success: " + validationSuccessful);
        }

        if (!validationSuccessful)
        {
            GA.API.Design.NewEvent("Shop:Error:ValidationFailed");
            GoogleAnalyticsHelper.MarkInvalidPurchase();
        }

        this.FinishPendingTransaction(transactionId, productId, validationSuccessful);

        this.PerformPendingValidation();
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the retry happens when pricing is missing, or when the
    /// state manager is up and a game is active; only otherwise is the shop rebuilt.
    /// </summary>
    public void UpdateProducts()
    {
        if (!this.PricingAvailable ||
            State.StateManager.UpAndRunning && SingletonManager.StateManager.InActiveGame)
        {
            // if no pricing, or in game, just retry in a bit
            SingletonManager.TimeManager.NotifyAfter(10f, this.UpdateProducts);
            return;
        }

        this.RefreshProductsInShop();
    }

    /// <summary>
    /// Asks the subclass for prices of every configured identifier, for example all 14 with the
    /// default configuration. Only one request is outstanding at a time.
    /// </summary>
    public void RequestPricingFromAppStore()
    {
        if (this.waitingForNewPricing)
        {
            return;
        }

        this.waitingForNewPricing = true;
        if (SingletonManager.debug)
        {
            Debug.Log("PurchasesManager: requesting pricing for " + Config.products.Count + " products");
        }

        // The keys are copied into a new list, so the identifiers handed to the subclass no longer
        // depend on the dictionary.
        this.RequestPricingFromAppStore(new List<string>(Config.products.Keys));
    }

    protected abstract void FinishPendingTransaction(string transactionId, string productId, bool validationSuccessful);
    protected abstract void RequestPricingFromAppStore(List<string> productIdentifiers);
    public abstract void PerformPendingValidation();

    /// <summary>
    /// The pending flag is cleared first because the delayed retry goes through the public
    /// RequestPricingFromAppStore, which would otherwise return immediately.
    /// </summary>
    protected void OnProductsPricingRequestFailed(string error)
    {
        this.waitingForNewPricing = false;
        if (!this.pricingRequestFailureReported)
        {
            Debug.LogError("PurchasesManager: pricing request failed: " + error);
            this.pricingRequestFailureReported = true;
        }

        // Retries every 10 seconds for as long as requests keep failing.
        DelayedActivator.InvokeLater(10f, this.RequestPricingFromAppStore);
    }

    /// <summary>
    /// The list is stored even when it is empty. UpdateProducts then either rebuilds the shop or
    /// schedules a retry, when there is no usable pricing or a game is active.
    /// </summary>
    protected void OnProductsPricingReceived(List<ProductPricing> pricings)
    {
        this.productPricings = pricings;
        this.waitingForNewPricing = false;
        if (SingletonManager.debug)
        {
            if (pricings.Count == 0)
            {
                Debug.LogError("PurchasesManager: received no prices from app store!");
            }
            else
            {
                Debug.Log("PurchasesManager: received from app store prices for " + pricings.Count + " products");
            }
        }

        this.UpdateProducts();
    }

    /// <summary>
    /// Both offers and the shop list are cleared before matching, so a product missing from the new
    /// pricing disappears. Each configured product is matched against the pricing by identifier,
    /// ignoring case. The first match is attached to the shared ProductData, and the product is
    /// then placed according to its type.
    /// </summary>
    private void RefreshProductsInShop()
    {
        this.productsInShop.Clear();
        this.NewUserOfferProduct = null;
        this.WingsRefillProduct = null;
        foreach (ProductData product in Config.products.Values)
        {
            ProductPricing pricing = this.productPricings.FirstOrDefault(p =>
                string.Equals(p.productIdentifier, product.identifier, System.StringComparison.OrdinalIgnoreCase));
            if (pricing == null)
            {
                continue;
            }

            // These ProductData objects live in the static configuration, so the attached pricing
            // is also seen through GetProductWithPricing.
            product.pricing = pricing;

            switch (product.type)
            {
                case ProductType.CoinDoubler:
                case ProductType.BasicPurchase:
                    this.productsInShop.Add(product);
                    break;
                case ProductType.ExtraWings:
                    // Example: if enumeration yields coinsTier1, extraWings and keysTier1, the
                    // single-line layout gives extraWings, coinsTier1, keysTier1; otherwise
                    // extraWings stays in the middle.
                    if (ShopPanel.IsSingleLine)
                    {
                        this.productsInShop.Insert(0, product);
                    }
                    else
                    {
                        this.productsInShop.Add(product);
                    }
                    break;
                case ProductType.NewUserOffer:
                    this.NewUserOfferProduct = product;
                    break;
                case ProductType.WingsRefill:
                    this.WingsRefillProduct = product;
                    break;
                // Any other type still gets pricing attached, but appears neither in the shop nor
                // as an offer.
                default:
                    continue;
            }
        }

        // Before the state manager is running, the lists are filled but no listener is notified
        // and no pending validation is picked up.
        if (!State.StateManager.UpAndRunning)
        {
            return;
        }

        SingletonManager.StateManager.messenger.InAppProductsReceived();
        // pick up any pending verification
        this.PerformPendingValidation();
    }

    /// <summary>
    /// Returns the configured product whether or not pricing has arrived, matching the identifier
    /// case-insensitively. Unknown identifiers give null.
    /// </summary>
    public ProductData GetRawProduct(string productIdentifier)
    {
        ProductData product;
        return Config.products.TryGetValue(productIdentifier, out product) ? product : null;
    }

    /// <summary>
    /// Also returns null for a known product until RefreshProductsInShop has attached pricing to
    /// it.
    /// </summary>
    [CanBeNull]
    public ProductData GetProductWithPricing(string productIdentifier)
    {
        ProductData product;
        return Config.products.TryGetValue(productIdentifier, out product) && product.pricing != null ? product : null;
    }

    /// <summary>
    /// Throws when payments are unavailable. A coin doubler is ignored when the multiplier is
    /// already 2, and any call is ignored while a local purchase is pending, so at most one store
    /// purchase is started from here at a time.
    /// </summary>
    public void Purchase(ProductData product)
    {
        if (!this.CanMakePayments)
        {
            throw new System.InvalidOperationException("Trying to purchase with no way to make payments");
        }

        if (product.type == ProductType.CoinDoubler && SingletonManager.Progress.CoinMultiplier == 2)
        {
            return;
        }

        if (!this.localPurchaseInProgress)
        {
            this.localPurchaseInProgress = true;
            this.DoMakePurchase(product);
        }
    }

    /// <summary>
    /// Price and currency are read from the attached pricing, so the product must have pricing
    /// before this is called.
    /// </summary>
    protected static void TrackFacebook(ProductData product)
    {
        Dictionary<string, object> purchaseParameters = new Dictionary<string, object>
        {
            { "fb_content_id", product.identifier }
        };

        FB.AppEvents.LogPurchase((float)product.pricing.price, product.currencyCode, purchaseParameters);
    }

    /// <summary>
    /// Sends the price in smallest units, e.g. 199 for a price string of 1.99, then a design event
    /// named with the short identifier, and then forces the queue to submit.
    /// </summary>
    protected void TrackPurchaseInGameAnalytics(ProductData product)
    {
        GA.API.Business.NewEvent(product.identifier, product.currencyCode, product.priceInSmallestDenominations);
        string eventName = "Shop:VerifiedPurchase:" + ShortProductIdentifier(product.identifier);
        GA.API.Design.NewEvent(eventName);
        GA_Queue.ForceSubmit();
    }

    /// <summary>
    /// Logs the transaction with the title, price and currency from the attached pricing, then a
    /// shop event tagged with experience and playtime, and forces submission.
    /// </summary>
    protected void TrackGoogleAnalytics([NotNull] string transactionId, ProductData product)
    {
        GoogleAnalyticsHelper.LogPurchase(transactionId, product.identifier, product.title,
            product.pricing.price, product.currencyCode);
        GoogleAnalyticsHelper.LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory.Shop,
            "VerifiedPurchase", ShortProductIdentifier(product.identifier));
        GoogleAnalyticsHelper.ForceSubmit();
    }

    /// <summary>
    /// Returns false without granting anything when Progress.PurchasedProduct rejects the
    /// transaction id. Otherwise it applies the type-specific effect and updates progress.
    /// BasicPurchase has no case in the switch, so it gets only the recording call and the shared
    /// progress update.
    /// </summary>
    public bool DeliverProduct([NotNull] string transactionIdentifier, [NotNull] ProductData product)
    {
        if (SingletonManager.debug)
        {
            Debug.Log("PurchasesManager: delivering product " + product.identifier +
                      " (from " + transactionIdentifier + ")");
        }

        // record transaction id to prevent duplicated rewards
        if (!SingletonManager.Progress.PurchasedProduct(product, transactionIdentifier))
        {
            Debug.LogWarning("Tried to deliver a product whose transaction has already been recorded");
            return false;
        }

        switch (product.type)
        {
            case ProductType.NewUserOffer:
                GA.API.Design.NewEvent("Shop:NewUserOffer:Purchased");
                GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Shop, "NewUserOffer", "Purchased");
                SingletonManager.StateManager.MenuManager.mapPanel.limitedOfferPanel.DeactivateOffer();
                break;
            case ProductType.WingsRefill:
                SingletonManager.Progress.RefillLives(false);
                GA.API.Design.NewEvent("Shop:WingsRefill:Purchased");
                GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Shop, "WingsRefill", "Purchased");
                if (GoogleAnalyticsHelper.Verbose)
                {
                    GoogleAnalyticsHelper.LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory.Progress, "Wings", "RefillPaid");
                }
                break;
            case ProductType.CoinDoubler:
                // Sets rather than increments the multiplier, which matches the check in Purchase
                // that skips a second doubler once the value is 2.
                SingletonManager.Progress.CoinMultiplier = 2;
                GA.API.Design.NewEvent("Shop:CoinDoubler:Purchased");
                GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Shop, "CoinDoubler", "Purchased");
                break;
            case ProductType.ExtraWings:
                // Example: the default extraWings product passes 5.
                SingletonManager.Progress.IncreaseWingsTank(product.wingsValue);
                GA.API.Design.NewEvent("Shop:ExtraWings:Purchased");
                GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Shop, "ExtraWings:" +
                                                              SingletonManager.Progress.ExtraWings, "Purchased");
                break;
        }

        // Runs for every delivered type, including types without a case in the switch.
        SingletonManager.ProgressManager.UpdateProgress(false);
        return true;
    }

    /// <summary>
    /// Strips the prefix shared by the default identifiers, so a default identifier reduces to its
    /// last segment, e.g. coinsTier1. Identifiers without that prefix are returned unchanged.
    /// </summary>
    public static string ShortProductIdentifier(string productCode)
    {
        return productCode.Replace("com.ixlavex.oddwingsescape.", string.Empty);
    }

    /// <summary>
    /// Deserialize builds new ProductData objects with no pricing. If a manager exists and can take
    /// payments, UpdateProducts reattaches the kept productPricings to the new objects. No new
    /// pricing request is made here.
    /// </summary>
    public static void UpdateConfiguration(JSONObject configJson)
    {
        Config.Deserialize(configJson);
        if (SingletonManager.Initialized &&
            SingletonManager.InAppPurchasesManager != null &&
            SingletonManager.InAppPurchasesManager.CanMakePayments)
        {
            SingletonManager.InAppPurchasesManager.UpdateProducts();
        }
    }

    public static JSONObject SerializeConfiguration()
    {
        return Config.Serialize();
    }

    protected abstract void DoMakePurchase(ProductData product);

    /// <summary>
    /// Holds products by identifier, ignoring case. It is filled from the defaults at construction
    /// and refilled on each Deserialize.
    /// </summary>
    private class Configuration : ISerializeJSON<Configuration>
    {
        /// <summary>
        /// Fallback list used both at construction and when a JSON configuration has no entries.
        /// Pricing attached to these shared instances stays on them.
        /// </summary>
        private static readonly List<ProductData> DefaultProducts = new List<ProductData>
        {
            new ProductData("com.ixlavex.oddwingsescape.coinDoubler",
                ProductType.CoinDoubler,   "coinDoubler", string.Empty, 0, 0, 0),
            new ProductData("com.ixlavex.oddwingsescape.coinsTier1",
                ProductType.BasicPurchase, "coins", "Shop_Coins_1_Tube",      15000,  0, 0),
            new ProductData("com.ixlavex.oddwingsescape.coinsTier2",
                ProductType.BasicPurchase, "coins", "Shop_Coins_2_TubeSet",   45000,  0, 0),
            new ProductData("com.ixlavex.oddwingsescape.coinsTier3",
                ProductType.BasicPurchase, "coins", "Shop_Coins_3_Globe",    100000,  0, 0),
            new ProductData("com.ixlavex.oddwingsescape.coinsTier4",
                ProductType.BasicPurchase, "coins", "Shop_Coins_4_Container",250000,  0, 0),
            new ProductData("com.ixlavex.oddwingsescape.coinsTier5",
                ProductType.BasicPurchase, "coins", "Shop_Coins_5_Tank",     700000,  0, 0),
            new ProductData("com.ixlavex.oddwingsescape.extraWings",
                ProductType.ExtraWings, "extraWings", string.Empty, 0, 0, 5),
            new ProductData("com.ixlavex.oddwingsescape.keysTier1",
                ProductType.BasicPurchase, "keys", "Shop_Keys_1_Pot",       0, 25, 0),
            new ProductData("com.ixlavex.oddwingsescape.keysTier2",
                ProductType.BasicPurchase, "keys", "Shop_Keys_2_Bowl",      0, 50, 0),
            new ProductData("com.ixlavex.oddwingsescape.keysTier3",
                ProductType.BasicPurchase, "keys", "Shop_Keys_3_Jar",       0,125, 0),
            new ProductData("com.ixlavex.oddwingsescape.keysTier4",
                ProductType.BasicPurchase, "keys", "Shop_Keys_4_Case",      0,300, 0),
            new ProductData("com.ixlavex.oddwingsescape.keysTier5",
                ProductType.BasicPurchase, "keys", "Shop_Keys_5_CargoCase", 0,800, 0),
            new ProductData("com.ixlavex.oddwingsescape.newUserOffer1",
                ProductType.NewUserOffer, 45000, 50, 0),
            new ProductData("com.ixlavex.oddwingsescape.wingsRefill",
                ProductType.WingsRefill,    0,  0, 0)
        };

        public readonly Dictionary<string, ProductData> products
            = new Dictionary<string, ProductData>(System.StringComparer.OrdinalIgnoreCase);

        public Configuration()
        {
            this.AddRange(DefaultProducts);
        }

        /// <summary>
        /// Keeps the first product for each identifier, ignoring case, so a later entry differing
        /// only in letter case is dropped.
        /// </summary>
        private void AddRange(IEnumerable<ProductData> range)
        {
            foreach (ProductData product in range)
            {
                if (!this.products.ContainsKey(product.identifier))
                {
                    this.products.Add(product.identifier, product);
                }
            }
        }

        /// <summary>
        /// A null or empty list restores the defaults. Otherwise the JSON entries fully replace the
        /// products, so any product left out of the JSON disappears.
        /// </summary>
        public void Deserialize(JSONObject jsonObject)
        {
            this.products.Clear();
            if (jsonObject.list == null || jsonObject.list.Count == 0)
            {
                this.AddRange(DefaultProducts);
                return;
            }

            this.AddRange(jsonObject.list.Select(ProductData.ReadFromJson));
        }

        public JSONObject Serialize()
        {
            return this.SerializeDiff(null);
        }

        /// <summary>
        /// Builds a JSON array with one full product object per dictionary entry, in enumeration
        /// order.
        /// </summary>
        public JSONObject SerializeDiff(Configuration reference)
        {
            JSONObject serializedRoot = new JSONObject(JSONObject.Type.ARRAY);
            foreach (ProductData product in this.products.Values)
            {
                serializedRoot.Add(product.Serialize());
            }

            return serializedRoot;
        }
    }
}
