using UnityEngine;

// The new-user offer panel opened from the map's offer icon: the offer's product button and the time left. It closes when
// the offer runs out or is bought (DeactivateOffer), and on a tap beside the button.
public class TimeLimitedOfferPanel : MonoBehaviour
{
    public InAppProductButton offerButton;
    public UILabel timeLeftLabel;

    private void OnEnable()
    {
        ProductData product = SingletonManager.InAppPurchasesManager.NewUserOfferProduct;
        if (product == null || SingletonManager.Progress.OfferTimeLeft <= 0f)
        {
            Close();
            return;
        }

        offerButton.Initialize(product, 1f);
        Update();
    }

    private void Update()
    {
        float timeLeft = SingletonManager.Progress.OfferTimeLeft;
        if (timeLeft <= 0f)
        {
            Close();
            return;
        }

        timeLeftLabel.text = Language.GetFormattedTimespan(timeLeft, false, true);
    }

    public void DeactivateOffer()
    {
        SingletonManager.Progress.DeactivateLimitedOffer();
        Close();
    }

    private void Close()
    {
        gameObject.SetActive(false);
        SingletonManager.StateManager.MenuManager.mapPanel.RefreshTimeLimitedOffer();
    }

    private void OnClick()
    {
        gameObject.SetActive(false);
    }
}
