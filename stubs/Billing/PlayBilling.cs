// Stand-in for Google Play billing, as the game's AndroidInAppPurchasesManager uses it (the store is not available here).
// It prices every product it is asked about from what the product holds, so the shop can list them, and answers each
// purchase on the next frame as cancelled: nobody pays. Only a test may make it pay, by setting PayForTests; then the
// purchase is answered as paid with a new order id, which IsPaid confirms when the game checks the purchase.
using System;
using System.Collections.Generic;

public static class PlayBilling
{
    // Set by tests only: while true, purchases are paid.
    public static bool PayForTests;

    private static readonly HashSet<string> paidOrders = new HashSet<string>();

    public static void RequestPrices(List<ProductData> products, Action<List<ProductPricing>> received)
    {
        var pricings = products.ConvertAll(Price);
        PlayBillingAnswers.NextFrame(() => received(pricings));
    }

    public static void Purchase(string productIdentifier, Action<string> paid, Action cancelled)
    {
        PlayBillingAnswers.NextFrame(() =>
        {
            if (!PayForTests)
            {
                cancelled();
                return;
            }
            string orderId = Guid.NewGuid().ToString("N");
            paidOrders.Add(orderId);
            paid(orderId);
        });
    }

    public static bool IsPaid(string orderId)
    {
        return paidOrders.Contains(orderId);
    }

    // 0.99 US$ for every 15,000 coins, 25 keys or 5 wings that the product holds (the smallest packs of the game's own
    // catalogue), rounded up to whole steps; 0.99 for a product that holds none of them (the coin doubler, the wings refill).
    private static ProductPricing Price(ProductData product)
    {
        double steps = product.coinValue / 15000.0 + product.keyValue / 25.0 + product.wingsValue / 5.0;
        int cents = Math.Max(1, (int)Math.Ceiling(steps - 1e-9)) * 100 - 1;
        string formattedPrice = "$" + cents / 100 + "." + (cents % 100).ToString("00");
        return new ProductPricing(product.identifier, Title(product), string.Empty, formattedPrice, cents / 100f, "USD");
    }

    private static string Title(ProductData product)
    {
        var contents = new List<string>();
        if (product.coinValue > 0)
        {
            contents.Add(product.coinValue + " coins");
        }
        if (product.keyValue > 0)
        {
            contents.Add(product.keyValue + " keys");
        }
        if (product.wingsValue > 0)
        {
            contents.Add(product.wingsValue + " wings");
        }
        return contents.Count > 0 ? string.Join(" and ", contents) : InAppPurchasesManager.ShortProductIdentifier(product.identifier);
    }
}
