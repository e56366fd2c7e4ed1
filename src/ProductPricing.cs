/*
 * Holds one product's store pricing, built from either a price string or a float. In both cases it
 * derives an integer price in smallest units by dropping every non-digit character from a string.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class ProductPricing
{
    public readonly string productIdentifier;
    public readonly string title;
    public readonly string description;
    public readonly string formattedPrice;
    public readonly string currencyCode;
    public readonly double price;
    public readonly int priceInSmallestDenominations;

    public ProductPricing(string productIdentifier, string title, string description, string formattedPrice, 
        string price, string currencyCode)
    {
        this.productIdentifier = productIdentifier;
        this.title = title;
        this.description = description;
        this.formattedPrice = formattedPrice;
        // A failed parse only logs an error and leaves price at 0.
        if (!double.TryParse(price, out this.price))
        {
            Debug.LogError(string.Format(@"Cannot parse purchase price ""{0}"" for product {1}!",
                formattedPrice, productIdentifier));
        }

        // Example: "1.99" becomes "199", giving 199; "0.99" becomes "099", giving 99.
        this.priceInSmallestDenominations = int.Parse(Regex.Replace(price, @"[^0-9]", string.Empty));
        this.currencyCode = currencyCode;
    }

    public ProductPricing(string productIdentifier, string title, string description, string formattedPrice,
        float price, string currencyCode)
    {
        this.productIdentifier = productIdentifier;
        this.title = title;
        this.description = description;
        this.formattedPrice = formattedPrice;
        this.price = price;
        // Here the digits come from the formatted price, e.g. "$4.99" gives 499.
        this.priceInSmallestDenominations = int.Parse(Regex.Replace(formattedPrice, @"[^0-9]", string.Empty));
        this.currencyCode = currencyCode;
    }
}
