using System.Collections.Generic;

// The game's Android billing bridge. The platform store is not available here: payments stay impossible
// (CanMakePayments is false), pricing requests fail, and nothing is handed to a store.
public class AndroidInAppPurchasesManager : InAppPurchasesManager
{
    protected override void RequestPricingFromAppStore(List<string> productIdentifiers)
    {
        this.OnProductsPricingRequestFailed("store not available");
    }

    protected override void DoMakePurchase(ProductData product)
    {
        this.localPurchaseInProgress = false;
    }

    public override void PerformPendingValidation()
    {
        this.IsValidatingPurchase = false;
    }

    protected override void FinishPendingTransaction(string transactionId, string productId, bool validationSuccessful)
    {
    }
}
