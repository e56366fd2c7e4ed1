using System.Collections.Generic;
using System.Linq;

// The game's Android billing bridge: it hands pricing requests and purchases on to Google Play billing (PlayBilling,
// stubs/Billing here). A paid purchase waits as a pending transaction until the store confirms its order; only then is the
// product delivered. A cancelled purchase just ends.
public class AndroidInAppPurchasesManager : InAppPurchasesManager
{
    // Paid purchases not checked and delivered yet: order id → product id.
    private readonly Dictionary<string, string> pendingTransactions = new Dictionary<string, string>();

    public override void Initialize()
    {
        this.CanMakePayments = true;
        this.RequestPricingFromAppStore();
    }

    protected override void RequestPricingFromAppStore(List<string> productIdentifiers)
    {
        PlayBilling.RequestPrices(productIdentifiers.ConvertAll(this.GetRawProduct), this.OnProductsPricingReceived);
    }

    protected override void DoMakePurchase(ProductData product)
    {
        PlayBilling.Purchase(product.identifier, orderId => this.PurchasePaid(orderId, product.identifier), this.PurchaseCancelled);
    }

    private void PurchasePaid(string orderId, string productId)
    {
        this.localPurchaseInProgress = false;
        this.pendingTransactions[orderId] = productId;
        this.PerformPendingValidation();
    }

    private void PurchaseCancelled()
    {
        this.localPurchaseInProgress = false;
    }

    // Checks the first pending transaction with the store; finishing it checks the next one.
    public override void PerformPendingValidation()
    {
        this.IsValidatingPurchase = this.pendingTransactions.Count > 0;
        if (this.IsValidatingPurchase)
        {
            string orderId = this.pendingTransactions.Keys.First();
            this.TransactionValidationCompleted(orderId, this.pendingTransactions[orderId], PlayBilling.IsPaid(orderId));
        }
    }

    protected override void FinishPendingTransaction(string transactionId, string productId, bool validationSuccessful)
    {
        this.pendingTransactions.Remove(transactionId);
        if (!validationSuccessful)
        {
            ShopPanel.ShowUnknownError(transactionId);
            return;
        }

        ProductData product = this.GetProductWithPricing(productId);
        if (product != null && this.DeliverProduct(transactionId, product))
        {
            TrackFacebook(product);
            this.TrackPurchaseInGameAnalytics(product);
            this.TrackGoogleAnalytics(transactionId, product);
        }
    }
}
