/// <summary>
/// Describes one shop product: its identifier, its type, its display resources, and the coins, keys
/// and wings it grants. It is read from and written to JSON under the key constants below. Store
/// pricing is attached later through the pricing property, and the title, description, price and
/// currency accessors read through it, so pricing must be set before they are used.
/// </summary>
public class ProductData
{
    /// <summary>
    /// JSON field names shared by ReadFromJson and Serialize, so changing one changes both the read
    /// format and the written format.
    /// </summary>
    private const string IdentifierKey = "code";
    private const string TypeKey = "type";
    private const string PrefabNameKey = "buttonPrefabId";
    private const string ImageNameKey = "image";
    private const string CoinValueKey = "coins";
    private const string KeyValueKey = "keys";
    private const string WingsValueKey = "wings";

    public readonly string identifier;
    public readonly ProductType type;

    public readonly string prefabName;
    public readonly string imageName;

    public readonly int coinValue;
    public readonly int keyValue;
    public readonly int wingsValue;

    public ProductData(string identifier, ProductType productType, string prefabName, string imageName,
        int coinValue, int keyValue, int wingsValue)
    {
        this.identifier = identifier;
        this.type = productType;
        this.prefabName = prefabName;
        this.imageName = imageName;
        this.coinValue = coinValue;
        this.keyValue = keyValue;
        this.wingsValue = wingsValue;
    }

    /// <summary>
    /// Used for types without a button or image, which get empty strings for both.
    /// </summary>
    public ProductData(string identifier, ProductType productType, int coinValue, int keyValue, int wingsValue)
    {
        this.identifier = identifier;
        this.type = productType;
        this.prefabName = string.Empty;
        this.imageName = string.Empty;
        this.coinValue = coinValue;
        this.keyValue = keyValue;
        this.wingsValue = wingsValue;
    }

    /// <summary>
    /// Null until pricing is attached, and the accessors below dereference it without a check.
    /// </summary>
    public ProductPricing pricing { get; set; }
    public string title { get { return this.pricing.title; } }
    public string description { get { return this.pricing.description; } }
    public string formattedPrice { get { return this.pricing.formattedPrice; } }
    public int priceInSmallestDenominations { get { return this.pricing.priceInSmallestDenominations; } }
    public string currencyCode { get { return this.pricing.currencyCode; } }

    /// <summary>
    /// Requires the code and type fields. The type starts as Hidden and keeps that value unless
    /// StoreEnumIfValid stores a parsed one. Each type then requires only the fields it reads.
    /// Numbers are cast from the JSON value to int, so 2.7 becomes 2.
    /// </summary>
    public static ProductData ReadFromJson(JSONObject json)
    {
        SerializationUtils.EnsureFieldsExist(json, new[] { IdentifierKey, TypeKey });
        ProductType productType = ProductType.Hidden;
        SerializationUtils.StoreEnumIfValid(json.GetField(TypeKey), ref productType);

        switch (productType)
        {
            case ProductType.BasicPurchase:
                SerializationUtils.EnsureFieldsExist(json, new[]
                {
                    PrefabNameKey, CoinValueKey, KeyValueKey, ImageNameKey
                });
                return new ProductData(json.GetField(IdentifierKey).str, productType,
                    json.GetField(PrefabNameKey).str, json.GetField(ImageNameKey).str,
                    (int)json.GetField(CoinValueKey).n, (int)json.GetField(KeyValueKey).n, 0);

            case ProductType.ExtraWings:
                SerializationUtils.EnsureFieldsExist(json, new[] { PrefabNameKey, WingsValueKey });
                return new ProductData(json.GetField(IdentifierKey).str, productType,
                    json.GetField(PrefabNameKey).str, string.Empty, 0, 0,
                    (int)json.GetField(WingsValueKey).n);

            case ProductType.CoinDoubler:
                SerializationUtils.EnsureFieldsExist(json, new[] { PrefabNameKey });
                return new ProductData(json.GetField(IdentifierKey).str, productType,
                    json.GetField(PrefabNameKey).str,
                    string.Empty, 0, 0, 0);

            // NewUserOffer, WingsRefill, Hidden and any other type land here, taking coin and key
            // values but no prefab, image or wings.
            default:
                SerializationUtils.EnsureFieldsExist(json, new[] { CoinValueKey, KeyValueKey });
                return new ProductData(json.GetField(IdentifierKey).str, productType,
                    (int)json.GetField(CoinValueKey).n, (int)json.GetField(KeyValueKey).n, 0);
        }
    }

    /// <summary>
    /// The coin doubler and wings refill flags come from the type; the three amounts are passed as
    /// stored.
    /// </summary>
    public PurchaseValue GetValue()
    {
        return new PurchaseValue(this.coinValue, this.keyValue, this.wingsValue,
            this.type == ProductType.CoinDoubler, this.type == ProductType.WingsRefill);
    }

    /// <summary>
    /// Writes every field regardless of type, with the type as its enum name. ReadFromJson reads
    /// back only the fields each type needs.
    /// </summary>
    public JSONObject Serialize()
    {
        JSONObject result = new JSONObject();
        result.AddField(IdentifierKey, this.identifier);
        result.AddField(TypeKey, this.type.ToString());
        result.AddField(PrefabNameKey, this.prefabName);
        result.AddField(ImageNameKey, this.imageName);
        result.AddField(CoinValueKey, this.coinValue);
        result.AddField(KeyValueKey, this.keyValue);
        result.AddField(WingsValueKey, this.wingsValue);
        return result;
    }
}
