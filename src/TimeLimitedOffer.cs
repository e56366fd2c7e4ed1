using JetBrains.Annotations;
using UnityEngine;

// On the map panel: when MapState has just activated the new-user offer (popupNeedsToBeShown), shows the offer's map
// icon and opens the offer panel before any other popup.
public class TimeLimitedOffer : MonoBehaviour
{
	public static bool popupNeedsToBeShown;

	[UsedImplicitly]
	private void Update()
	{
		if (!popupNeedsToBeShown)
			return;

		popupNeedsToBeShown = false;
		MapPanel mapPanel = SingletonManager.StateManager.MenuManager.mapPanel;
		mapPanel.RefreshTimeLimitedOffer();
		mapPanel.limitedOfferPanel.gameObject.SetActive(true);
	}
}
