/*
 * The in-app shop screen. Opening it hides the map, 3D map, bird-selection and upgrade panels and
 * remembers which were visible so that closing restores them; an empty product list instead
 * reports a failure and closes at once. RefreshProductButtons rebuilds the product buttons
 * whenever shouldRefreshButtons is set, at start or via InAppProductsReceived. ScrollTo waits for
 * any rebuild to finish, resets the scroll view and, on single-line displays, moves to a chosen
 * button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class ShopPanel : MonoBehaviour
{
    public enum FocusType
    {
        None,
        Coins,
        Keys,
        FirstProduct,
    }

    public GameObject buttonsList;
    public GameObject defaultButtonPrefab;

    public UIScrollView scrollView;

    /// <summary>
    /// Starts true so the first Update builds the buttons; refreshingButtons then keeps a second
    /// rebuild from overlapping a running one.
    /// </summary>
    bool shouldRefreshButtons = true;

    bool refreshingButtons;
    readonly Dictionary<string, GameObject> prefabsByName = new Dictionary<string, GameObject>();

    bool restorePreviousScreen;
    bool mapActive;
    bool birdSelectionActive;
    bool birdUpgradeActive;

    /// <summary>
    /// Cleared by each rebuild and set by the first ScrollTo afterwards, which then waits one extra
    /// frame.
    /// </summary>
    bool openedSinceButtonRefresh;

    /// <summary>
    /// Glow scale per product image name; images not listed use 1.
    /// </summary>
    public Dictionary<string, float> imageNameToGlowScale = new Dictionary<string, float>
                                                            {
                                                                { "Shop_Coins_2_TubeSet", 1.1f },
                                                                { "Shop_Coins_3_Globe", 1.2f },
                                                                { "Shop_Coins_4_Container", 1.35f },
                                                                { "Shop_Coins_5_Tank", 1.5f },
                                                                { "Shop_Keys_2_Bowl", 1.1f },
                                                                { "Shop_Keys_3_Jar", 1.2f },
                                                                { "Shop_Keys_4_Case", 1.35f },
                                                                { "Shop_Keys_5_CargoCase", 1.5f },
                                                            };

    /// <summary>
    /// Maps product identifiers to the text key of the tag shown on their button; other products
    /// get an empty tag.
    /// </summary>
    public Dictionary<string, string> productIdToLabel = new Dictionary<string, string>
                                                         {
                                                             { "com.ixlavex.oddwingsescape.coinsTier3", "shop.mostpopular" },
                                                             { "com.ixlavex.oddwingsescape.keysTier2", "shop.mostpopular" },
                                                             { "com.ixlavex.oddwingsescape.coinsTier5", "shop.bestvalue" },
                                                             { "com.ixlavex.oddwingsescape.keysTier5", "shop.bestvalue" },
                                                         };

    public static bool IsSingleLine
    {
        get { return PlatformInfo.IsSmallDisplay; }
    }


    [UsedImplicitly]
    void OnEnable()
    {
        // Cleared first so that, if the method returns early, OnDisable does not restore panels it
        // never hid.
        restorePreviousScreen = false;

        // With no products the shop closes itself at once; that SetActive(false) runs OnDisable
        // while restorePreviousScreen is still false.
        if (SingletonManager.InAppPurchasesManager.productsInShop.Count == 0)
        {
            SingletonManager.StateManager.TriggerEvent(State.GameEventType.ProductListFailed);
            gameObject.SetActive(false);
            GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Shop, "FailedToOpen");
            return;
        }

        var menuManager = SingletonManager.StateManager.MenuManager;

        mapActive = menuManager.mapPanel.gameObject.activeSelf;
        birdSelectionActive = menuManager.birdSelectionPanel.gameObject.activeSelf;
        birdUpgradeActive = menuManager.upgradePanel.gameObject.activeSelf;

        menuManager.mapPanel.gameObject.SetActive(false);
        menuManager.map3D.gameObject.SetActive(false);
        menuManager.birdSelectionPanel.gameObject.SetActive(false);
        menuManager.upgradePanel.gameObject.SetActive(false);

        restorePreviousScreen = true;

        GA.API.Design.NewEvent("Shop:Open");
        GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Shop, "Open");
    }

    [UsedImplicitly]
    void OnDisable()
    {
        var menuManager = SingletonManager.StateManager.MenuManager;

        if (restorePreviousScreen)
        {
            menuManager.mapPanel.gameObject.SetActive(mapActive);
            menuManager.map3D.gameObject.SetActive(mapActive);
            menuManager.birdSelectionPanel.gameObject.SetActive(birdSelectionActive);
            menuManager.upgradePanel.gameObject.SetActive(birdUpgradeActive);

            restorePreviousScreen = false;
        }
        // Runs on every close, including the early close for an empty product list.
        menuManager.lifeLevelIndicator.DisableTemporarily();
    }

    [UsedImplicitly]
    void Update()
    {
        if (shouldRefreshButtons)
        {
            PopulateShop();
        }
    }

    /// <summary>
    /// Requests a rebuild; if one is already running, the flag makes it run again when the current
    /// pass ends.
    /// </summary>
    public void InAppProductsReceived()
    {
        shouldRefreshButtons = true;
        PopulateShop();
    }

    void PopulateShop()
    {
        // Started on the state manager so the rebuild can run even while this panel is inactive,
        // where Unity cannot start its own coroutines.
        SingletonManager.StateManager.StartCoroutine(RefreshProductButtons());
    }

    IEnumerator RefreshProductButtons()
    {
        if (refreshingButtons)
            yield break;

        shouldRefreshButtons = false;
        refreshingButtons = true;

        UIPanel scrollViewPanel = scrollView.GetComponent<UIPanel>();
        // Hidden while buttons are removed and recreated, and shown again after the grid has been
        // laid out.
        scrollViewPanel.alpha = 0f;

        UIGrid grid = buttonsList.GetComponent<UIGrid>();
        Transform listTransform = buttonsList.transform;
        // Doubles cell sizes once on small displays, so a 100-unit cell becomes 200;
        // doubledAlready stops later rebuilds from doubling again.
        if (IsSingleLine && !doubledAlready)
        {
            grid.cellWidth *= 2;
            grid.cellHeight *= 2;
            listTransform.parent.localPosition += Vector3.up * 4;
            doubledAlready = true;
        }

        openedSinceButtonRefresh = false;
        if (listTransform.childCount > 0)
        {
            // Unity destroys objects at the end of the frame, so the yield lets the old buttons
            // disappear before the new ones are added.
            MiscUtils.DestroyChildren(buttonsList);
            grid.Reposition();

            yield return null;
        }

        if (!SingletonManager.InAppPurchasesManager.ShopProductsAvailable)
            yield break;

        // Taken as an array before looping, so the loop works on a fixed set of products across
        // its yields.
        ProductData[] productsInShop = SingletonManager.InAppPurchasesManager.productsInShop.ToArray();
        foreach (ProductData product in productsInShop)
        {
            // While the shop is hidden, the loop pauses a frame before creating the next button.
            if (!gameObject.activeInHierarchy)
            {
                yield return null;
            }

            var button = (GameObject)Instantiate(LoadPrefab(product.prefabName), Vector3.zero, Quaternion.identity);
            button.transform.parent = listTransform;
            button.SetActive(true);

            float scale;
            if (!imageNameToGlowScale.TryGetValue(product.imageName, out scale))
                scale = 1f;

            var inAppProductButton = button.GetComponent<InAppProductButton>();
            inAppProductButton.Initialize(product, scale);
            string productLabel;
            inAppProductButton.SetTicket(productIdToLabel.TryGetValue(product.identifier, out productLabel)
                                             ? new TextKey(productLabel)
                                             : Language.Empty);

            button.transform.localScale = Vector3.one;
        }

        // Larger displays get two rows: 9 products give (9 + 1) >> 1 = 5 per line, and 4 give 2. A
        // value of 0 sets no per-line limit on the grid.
        grid.maxPerLine = IsSingleLine ? 0 : ((productsInShop.Length + 1) >> 1);
        grid.repositionNow = true;

        yield return null;

        if (gameObject.activeInHierarchy)
        {
            scrollView.ResetPosition();
        }

        scrollViewPanel.alpha = 1f;
        refreshingButtons = false;

        if (shouldRefreshButtons)
            PopulateShop();
    }

    /// <summary>
    /// Caches prefabs by name. A name like "coins" loads UI/ShopButtonCoins from Resources, and a
    /// missing resource falls back to defaultButtonPrefab, which is cached too.
    /// </summary>
    GameObject LoadPrefab(string prefabName)
    {
        GameObject prefab;
        if (prefabsByName.TryGetValue(prefabName, out prefab))
            return prefab;

        prefab = Resources.Load<GameObject>("UI/ShopButton" + (prefabName.Substring(0, 1).ToUpper() + prefabName.Substring(1))) ??
                 defaultButtonPrefab;
        prefabsByName.Add(prefabName, prefab);

        return prefab;
    }


    public void ScrollTo(FocusType focusType)
    {
        // Coroutines can't start on an inactive object, so the request is dropped while the shop
        // is hidden.
        if (gameObject.activeInHierarchy)
            StartCoroutine(_ScrollTo(focusType));
    }

    IEnumerator _ScrollTo(FocusType focusType)
    {
        if (focusType == FocusType.None)
            yield break;

        // Wait for refresh (if necessary)
        while (refreshingButtons)
        {
            yield return null;
        }

        // Need to wait until actual first-open (for cases where ScrollTo is requested without having refreshed)
        if (!openedSinceButtonRefresh)
        {
            openedSinceButtonRefresh = true;
            yield return null;
        }

        scrollView.ResetPosition();

        // Only single-line layouts scroll to a product; otherwise the reset position is final.
        if (!IsSingleLine)
            yield break;

        Transform productTransform = null;
        var inAppProductButtons = scrollView.GetComponentsInChildren<InAppProductButton>();
        foreach (var inAppProductButton in inAppProductButtons)
        {
            // FirstProduct takes the first button found; Coins and Keys take the first one with a
            // positive coin or key value.
            if (focusType == FocusType.FirstProduct)
            {
                productTransform = inAppProductButton.transform;
                break;
            }

            if ((focusType == FocusType.Coins && inAppProductButton.coinValue > 0) ||
                (focusType == FocusType.Keys && inAppProductButton.keyValue > 0))
            {
                productTransform = inAppProductButton.transform;
                break;
            }
        }

        if (productTransform == null)
            yield break;

        Vector3 productPosition = productTransform.localPosition;
        // A negative x is not scrolled to, and a warning is logged when SingletonManager.debug is
        // set.
        if (productPosition.x < 0)
        {
            if (SingletonManager.debug)
                Debug.LogWarning("Couldn't focus on " + focusType + " because transform.x was " + productPosition.x);
            yield break;
        }

        // Moves the content by the opposite of the button's local position, bringing the button to
        // the view's origin.
        scrollView.MoveRelative(-productPosition);
    }

    bool doubledAlready;

    /// <summary>
    /// Shows an OK dialog with a generic error, or with a validation error that includes the
    /// transaction id when one is given.
    /// </summary>
    public static void ShowUnknownError(string transactionId = "")
    {
        var message = string.IsNullOrEmpty(transactionId)
                          ? new TextKey("shop.status.error")
                          : new TextKey("shop.status.validationerror", transactionId);

        SingletonManager.StateManager.MenuManager.dialogs.ShowSmallDialog(message,
                                                                          new TextKey("shop.title"),
                                                                          DialogManager.DialogId.OK);
    }
}
