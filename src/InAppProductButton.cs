/*
 * One shop entry for an in-app product. Initialize fills the price, title, count, image, glow and
 * ticket from ProductData, and doubles the whole layout when the shop is in single-line mode.
 * Update dims the entry while it is disabled or while a purchase is running, and re-checks coin
 * doubler and extra wings entries every frame so their state follows the player's progress.
 * OnClick hands the product to the purchase manager unless it is disabled or busy.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class InAppProductButton : MonoBehaviour
{
    public UILabel priceLabel;
    public UILabel titleLabel;
    public UILabel countLabel;
    public UILabel imageLabel;
    public UISprite imageSprite;
    public UISprite glowSprite;
    public UISprite ticket;
    public UISprite panel;
    public TextHandler ticketLabel;
    public TextHandler disabledProductText;

    public bool specialOfferItem;

    private bool productDisabled;
    /// <summary>
    /// Life maximum last used for the wings label; Update compares against it to redraw only on
    /// change.
    /// </summary>
    private int maxWings;

    private ProductData product;

    public int coinValue
    {
        get {
            // These properties return 0 until Initialize has set a product.
            return product == null ? 0 : product.coinValue;
        }
    }

    public int keyValue
    {
        get
        {
            return product == null ? 0 : product.keyValue;
        }
    }

    [UsedImplicitly]
    private void OnClick()
    {
        // Clicks are ignored while this product is disabled or while any purchase is in progress.
        if (productDisabled || SingletonManager.InAppPurchasesManager.PurchaseInProgress)
        {
            return;
        }

        SingletonManager.InAppPurchasesManager.Purchase(product as ProductData);
    }

    [UsedImplicitly]
    private void  Update()
    {
        // Alpha is 0.35 while the product is disabled, or during a purchase except on
        // special-offer items, and 1 otherwise. The 0.01 tolerance stops the alpha from being
        // reassigned every frame.
        float targetAlpha = productDisabled || (SingletonManager.InAppPurchasesManager.PurchaseInProgress && !specialOfferItem) ? 0.35f : 1;
        if (panel != null && Mathf.Abs(panel.alpha - targetAlpha) > 0.01f)
        {
            panel.alpha = targetAlpha;
        }
        if (ticket != null && Mathf.Abs(ticket.alpha - targetAlpha) > 0.01f)
        {
            ticket.alpha = targetAlpha;
        }
        if (product == null)
        {
            return;
        }
        switch (product.type)
        {
            case ProductType.CoinDoubler:
                // The doubler counts as owned once the multiplier is 2; DisableProduct runs only
                // when that state flips.
                bool doublerDisabled = SingletonManager.Progress.CoinMultiplier == 2;
                if (doublerDisabled != productDisabled)
                {
                    DisableProduct(doublerDisabled, new TextKey("shop.disabledproduct.alreadypurchased"));
                }
                break;
            case ProductType.ExtraWings:
                int newMaxWings = LifeManager.MaximumLifeCount;
                if (newMaxWings != maxWings)
                {
                    UpdateWingsProduct(newMaxWings);
                }
                break;
        }
    }

    public void Initialize(ProductData productData, float glowScale)
    {
        product = productData;

        priceLabel.text = product.formattedPrice;
        if (titleLabel != null)
        {
            titleLabel.GetComponent<TextHandler>().Key = Language.Literal(product.title);
        }

        switch (product.type)
        {
            case ProductType.BasicPurchase:
                // Shows the larger of the coin and key values.
                countLabel.text = string.Format("{0:# ##0}", Math.Max(product.coinValue, product.keyValue));
                break;
            case ProductType.CoinDoubler:
                break;
            case ProductType.ExtraWings:
                UpdateWingsProduct(LifeManager.MaximumLifeCount);
                break;
        }

        // Keeps the prefab's sprite when the product has no image name.
        if (imageSprite != null && product.imageName != string.Empty)
        {
            imageSprite.spriteName = product.imageName;
            imageSprite.MakePixelPerfect();
        }

        if (glowSprite != null)
        {
            glowSprite.transform.localScale = Vector3.one*glowScale;

            TweenScale tweenScale = glowSprite.transform.parent.GetComponent<TweenScale>();
            TweenRotation glowTween = glowSprite.GetComponent<TweenRotation>();

            if (tweenScale != null && glowTween != null)
            {
                // One random factor drives both the glow rotation and the scale phase, so several
                // glows on screen do not pulse in step.
                float randomFactor = UnityEngine.Random.Range(0, 1f);
                glowTween.tweenFactor = randomFactor;
                tweenScale.phase = randomFactor;
            }
        }

        if (ticketLabel != null)
        {
            bool isGerman = Language.Current == LanguageType.German;
            // German ticket text uses size 18 instead of 20.
            ticketLabel.GetComponent<UILabel>().fontSize = isGerman ? 18 : 20; 
        }

        // Special-offer items keep their size in single-line mode.
        if (ShopPanel.IsSingleLine && !specialOfferItem)
        {
            SwitchToDoubleSize();
        }
    }

    public void SetTicket(TextKey key)
    {
        // The ticket is hidden when its key has no id.
        ticket.gameObject.SetActive(key.id != string.Empty);
        ticketLabel.Key = key;
    }

    private void DisableProduct(bool disable, TextKey textKey)
    {
        productDisabled = disable;
        disabledProductText.gameObject.SetActive(disable);
        if (ticket != null)
        {
            // A disabled product hides its ticket; re-enabling shows it again only if the ticket
            // has text.
            ticket.gameObject.SetActive(!disable && ticketLabel.Key.id != string.Empty);
        }
        if (disable)
        {
            disabledProductText.Key = textKey;
        }
    }

    private void UpdateWingsProduct(int newMaxWings)
    {
        maxWings = newMaxWings;
        // Total is the current life maximum plus the product's wings. For example, a maximum of 5
        // and 2 wings gives 7 in both labels.
        int totalWings = maxWings + product.wingsValue;
        countLabel.GetComponent<TextHandler>().Key = new TextKey("shop.extrawings.description", totalWings);
        imageLabel.text = totalWings.ToString("D");
    }

    /// <summary>
    /// Doubles positions, sizes, font sizes, anchors, the collider and the clip region. Each call
    /// doubles again, so a second call gives four times the original size.
    /// </summary>
    [ContextMenu("Switch to double size")]
    public void SwitchToDoubleSize()
    {
        // Collects the child transforms first, then rescales each one below.
        System.Collections.Generic.IEnumerable<Transform> transforms = MiscUtils.GetAllChildTransforms(transform);
        BoxCollider boxCollider = GetComponent<BoxCollider>();
        boxCollider.size *= 2;

        // Doubling the clip region keeps the enlarged children inside the panel's visible area.
        UIPanel panelElement = panel.GetComponent<UIPanel>();
        panelElement.baseClipRegion *= 2;

        foreach (Transform t in transforms)
        {
            UIWidget widget = t.GetComponent<UIWidget>();
            if (widget == null)
            {
                // Transforms without a widget only have their position doubled.
                t.localPosition *= 2;
                continue;
            }

            UILabel label = widget as UILabel;
            if (label != null)
            {
                label.fontSize *= 2;

                // ResizeFreely labels size themselves from the font, so only other overflow modes
                // get doubled dimensions.
                if (label.overflowMethod != UILabel.Overflow.ResizeFreely)
                {
                    label.SetDimensions(label.width*2, label.height*2);
                }
            }

            UISprite sprite = widget as UISprite;

            if (sprite != null)
            {
                // Looks for an atlas named "<current atlas name> HD" under Resources/Atlas/NGUI
                // and keeps the current atlas if none is found.
                string atlasPath = "Atlas/NGUI/" + sprite.atlas.name + " HD";

                UIAtlas doubleAtlas = Resources.Load<UIAtlas>(atlasPath);
                if (doubleAtlas != null)
                {
                    sprite.atlas = doubleAtlas;
                }
            }

            // Anchored widgets double their anchor offsets instead of their position. Unanchored
            // labels skip the width and height step because their dimensions were handled above.
            if (widget.isAnchored)
            {
                widget.leftAnchor.absolute *= 2;
                widget.rightAnchor.absolute *= 2;
                widget.topAnchor.absolute *= 2;
                widget.bottomAnchor.absolute *= 2;
            }
            else
            {
                t.localPosition *= 2;
                if (label == null)
                {
                    widget.width *= 2;
                    widget.height *= 2;
                }
            }
        }
    }
}
