/*
 * Drives the wings panel: a title that depends on the count, a countdown to the next wing, a
 * refill button, and a watch-ad button worth numberOfWingsRewarded wings. The refill is free in
 * one tutorial case and otherwise is an in-app purchase. OnEnable reads the current state, sets
 * the labels, may open a tutorial speech dialog, and either adds the ad elements or snaps the
 * panel into its full-wings state. Update checks refill availability every frame and, about once
 * per second, refreshes the labels and animates gains and the move to full. Ad availability
 * arrives from SDK callbacks: UpdatePanel on offer responses, and EnableAdsButton after an offers
 * request on resume.
 */
using DarkTonic.MasterAudio;
using SponsorPay;
using System.Collections;
using JetBrains.Annotations;
//using SponsorPayPlugin;
using TouchScript.Gestures;
using UnityEngine;

public class LifeStatusPanel : MonoBehaviour 
{
	public UILabel titleLabel;
    public UILabel timeToNextCountLabel;
	public GameObject refillButton;
	public GameObject watchAdButton;
	public GameObject videoAdsElements;
	public UILabel refillPriceLabel;
	public GameObject fullLifesElements;
	public GameObject notFullLifesElements;
	public TweenPosition lifeIndicatorTween;
	public UISprite contentPanel;
	public UILabel adRewardLabel;
	
	
	
	/// <summary>
	/// Tween group ids passed to MenuManager.PlayTweenGroup.
	/// </summary>
	private const int TweenGroupFullWings = 30;
	private const int TweenGroupWingGain = 25;

	/// <summary>
	/// Panel heights with and without the ad elements. UpdatePanel treats SmallSize as "ad elements
	/// not added yet".
	/// </summary>
	private const int BigSize = 505;
	private const int SmallSize = 384;
	
	private int numberOfWingsRewarded = 2;
	
	private int lastLivesCount = -1;
	private float timeToNextUpdate;
	
	readonly Color normalRefillColor = new Color(101f/255f, 197f/255f, 0f/255f);
	readonly Color normalAdRefillColor = new Color(6f / 255f, 139f / 255f, 219f / 255f);
	readonly Color disabledColor = new Color(0.5f, 0.5f, 0.5f);
	
	private readonly TextKey titleFullTextKey = new TextKey("lifestatus.full.title");
	private readonly TextKey titleEmptyTextKey = new TextKey("lifestatus.empty");
	private readonly TextKey titleSomeTextKey = new TextKey("lifestatus.wings.title");
	private readonly TextKey refillFreeTextKey = new TextKey("lifestatus.button.free");

	private bool refillForFree;
	private bool refillButtonEnabled;
	/// <summary>
	/// A free refill is always available; a paid one needs a product, payment permission and no
	/// purchase already in progress.
	/// </summary>
	private bool RefillAvailable { get
	  {
        if (refillForFree) return true;
        var iapManager = SingletonManager.InAppPurchasesManager;
	    return iapManager.WingsRefillProduct != null &&
                iapManager.CanMakePayments &&
                !iapManager.PurchaseInProgress;
	}}
    private readonly Vector2 bigPanelFullTextOffset = new Vector2(0f, 54f);
    private readonly Vector2 smallPanelFullTextOffset = new Vector2(0f, 38f);
	
	private PrewarmLabelOnGameStart[] staticLabelPrewarmers;
	
	[UsedImplicitly]
    private void Awake()
	{
		// Seeds the cached state from the button's current active flag, so a first
		// EnableRefillButton call with the same value changes nothing.
		refillButtonEnabled = refillButton.gameObject.activeSelf;
		UIEventListener.Get(refillButton).onClick = OnPurchaseClick;
		UIEventListener.Get(watchAdButton).onClick = OnAdClick;
	}

	[UsedImplicitly]
    private void Start()
	{
		var pluginInstance = SponsorPayPluginMonoBehaviour.PluginInstance;
		pluginInstance.OnBrandEngageRequestResponseReceived += UpdatePanel;
	}
	
    [UsedImplicitly]
    private void OnEnable()
	{
		WarmupLabels();
		
		var wings = Mathf.FloorToInt(SingletonManager.Progress.LifeLevel);
		
		lastLivesCount = wings;
		
		// The refill is free only at exactly zero wings, and only before the FirstWingsRefill
		// tutorial is completed.
		refillForFree = wings == 0 && !SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FirstWingsRefill);
		
		numberOfWingsRewarded = ConfigurationManager.EconomyParameters.numberOfWingsRewarded;

		// The reward label text is built with the configured wing count.
		adRewardLabel.GetComponent<TextHandler>().Key = new TextKey("lifestatus.getwings", numberOfWingsRewarded);
		
		EnableRefillButton(RefillAvailable);
		
		var isFull = wings >= LifeManager.MaximumLifeCount;
		if (isFull)
		{
		    titleLabel.GetComponent<TextHandler>().Key = titleFullTextKey;
		}
		
		if (refillForFree)
		{
			refillPriceLabel.GetComponent<TextHandler>().Key = refillFreeTextKey;
			
			// Closing this dialog completes the WingsIntroduction tutorial.
			SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(
                SpeechCharacter.Franky,
                UIScreenPosition.Left,
				dialogEvent => SingletonManager.TutorialManager.CompleteTutorial(TutorialType.WingsIntroduction),
                new TextKey("tutorial.wings"),
                new TextKey("tutorial.outofwings")
            );
		}
		else
		{
		    var wingsRefillProduct = SingletonManager.InAppPurchasesManager.WingsRefillProduct;
		    if (wingsRefillProduct != null)
		    {
		        refillPriceLabel.GetComponent<TextHandler>().Key = Language.Literal(wingsRefillProduct.formattedPrice);
		    }
		    else
		    {
		        refillPriceLabel.GetComponent<TextHandler>().Key = new TextKey("lifestatus.unavailable");
		    }

			// The intro dialog appears only until WingsIntroduction has been completed.
			if(!SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.WingsIntroduction))
			{
				SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(
                    SpeechCharacter.Franky,
                    UIScreenPosition.Left,
                    dialogEvent => SingletonManager.TutorialManager.CompleteTutorial(TutorialType.WingsIntroduction),
                    new TextKey("tutorial.wings"));
			}
		}

		if (!isFull)
		{
			// The ad elements are added only when offers exist and the reward is above zero;
			// otherwise the panel uses the small height.
			AddVideoAdsElements(FyberSDKManager.OffersAvailable && numberOfWingsRewarded > 0);
		}
		else
		{
			// When full, the forward animation runs instantly and the fanfare does not play.
			StartCoroutine(AnimateLifeRefill(true, false));
		}
		
		timeToNextUpdate = 0;
	}

	public void AddVideoAdsElements(bool areOffersAvailable)
	{
		StartCoroutine(SetPanelSize(areOffersAvailable));
		// An instant reverse animation shows the not-full elements and hides the full ones.
		StartCoroutine(AnimateLifeRefill(true, true));
	}

	private void UpdatePanel(bool adsAvailable)
	{
        // The height check keeps the ad elements from being added a second time.
        if (adsAvailable && gameObject.activeInHierarchy && contentPanel.height == SmallSize) AddVideoAdsElements(true);
	}
	
	[UsedImplicitly]
    private void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			// On resuming the app, offers are requested again and the result enables or disables
			// the ad button.
			FyberSDKManager.RequestOffers(EnableAdsButton);
		}
	}

	private void EnableRefillButton(bool enable)
	{
	    // Update calls this every frame, so the cached flag skips the component lookups when
	    // nothing has changed.
	    if (refillButtonEnabled == enable) return;
	    refillButtonEnabled = enable;
		refillButton.GetComponent<Collider>().enabled = enable;
		refillButton.GetComponent<UISprite>().color = enable ? normalRefillColor : disabledColor;
	}
	
	private void EnableAdsButton(bool adsAvailable)
	{
		// With no reward configured, the button stays disabled even when ads exist. "ButtonShown"
		// is logged only when the button is enabled.
		adsAvailable &= numberOfWingsRewarded > 0;

		if (adsAvailable)
		{
			GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Ads, "ButtonShown", "Refill");
		}
		
		watchAdButton.GetComponent<Collider>().enabled = adsAvailable;
		watchAdButton.GetComponent<UISprite>().color = adsAvailable ? normalAdRefillColor : disabledColor;
	}

	private IEnumerator SetPanelSize(bool adsAvailable)
	{
		// The height changes first; the ad elements, anchor offset and button state follow one
		// frame later.
		contentPanel.height = adsAvailable ? BigSize : SmallSize;

		yield return null;

		videoAdsElements.SetActive(adsAvailable);

		var anchors = fullLifesElements.GetComponentsInChildren<UIAnchor>(true);

		// Only the first UIAnchor found under the full-wings elements, inactive ones included,
		// gets the offset. At least one must exist.
		anchors[0].pixelOffset = adsAvailable ? bigPanelFullTextOffset : smallPanelFullTextOffset;

		EnableAdsButton(adsAvailable);
		
		yield return null;
	}
	
	[UsedImplicitly]
    private void Update() 
	{
		EnableRefillButton(RefillAvailable);
		timeToNextUpdate -= RealTime.deltaTime;
		if (timeToNextUpdate > 0F) return;
		// Adds one second, so the block below runs about once per second.
		timeToNextUpdate++;
		var wings = Mathf.FloorToInt(SingletonManager.Progress.LifeLevel);
		var isFull = wings >= LifeManager.MaximumLifeCount;
		// Time to the next wing, rounded to whole seconds, then formatted as a timespan.
		var timeToNextWing = Mathf.RoundToInt(SingletonManager.Progress.TimeToNextLife);
	    timeToNextCountLabel.text = Language.GetFormattedTimespan(timeToNextWing, false, false);
		
		if (isFull)
		{
		    titleLabel.GetComponent<TextHandler>().Key = titleFullTextKey;
		}
		else
		{
			titleLabel.GetComponent<TextHandler>().Key = wings <= 0 ? titleEmptyTextKey : titleSomeTextKey;
		}
		
		// The rest runs only when the count changes. For example, a rise from 3 to 4 while still
		// below the maximum plays the gain tween; reaching the maximum plays the animated refill
		// with its fanfare.
		if(lastLivesCount == wings) return;
		
		if(lastLivesCount < wings && !isFull)
		{
			MenuManager.PlayTweenGroup(gameObject,TweenGroupWingGain,false,false,false);
		}
		
		lastLivesCount=wings;

		if (isFull)
		{
			StartCoroutine(AnimateLifeRefill(false, false));
		}
	}
	
	
	private IEnumerator AnimateLifeRefill(bool instant, bool reverse)
	{
		// Waits one frame, then updates the parent's anchors and aims the tween at the negated
		// parent position.
		yield return null;
		lifeIndicatorTween.transform.parent.GetComponent<UIWidget>().UpdateAnchors();
		lifeIndicatorTween.to = -lifeIndicatorTween.transform.parent.localPosition;
		MenuManager.PlayTweenGroup(gameObject, TweenGroupFullWings, reverse, instant, false);
		fullLifesElements.SetActive(!reverse);
		notFullLifesElements.SetActive(reverse);

		if (!reverse && !instant)
		{
			MasterAudio.PlaySoundAndForget("LevelUpFanfare");
		}
	}
	
	private void OnPurchaseClick(GameObject go)
	{
		// Wings missing up to the maximum; a click on a full panel does nothing.
		var left = LifeManager.MaximumLifeCount - Mathf.FloorToInt(SingletonManager.Progress.LifeLevel);
		
		if (left <= 0) return;
		
		if (refillForFree)
		{
			// The free refill is used once: the flag is cleared and FirstWingsRefill is completed,
			// so a later OnEnable does not offer it again.
			refillForFree = false;
			
			GoogleAnalyticsHelper.LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory.Progress,
																"Wings",
																"RefillFree");
			
			SingletonManager.TutorialManager.CompleteTutorial(TutorialType.FirstWingsRefill);
			SingletonManager.Progress.RefillLives(true);
            SingletonManager.ProgressManager.UpdateProgress(false);
		}
		else
		{
			// Update sets the button again each frame from RefillAvailable.
			EnableRefillButton(false);
			
			GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Shop,
										"WingsRefill",
										"PurchaseClicked");

            SingletonManager.InAppPurchasesManager.Purchase(SingletonManager.InAppPurchasesManager.WingsRefillProduct);
		}
	}

	private void OnAdClick(GameObject go)
	{
		// The button is re-enabled by EnableAdsButton calls from SetPanelSize or from an offers
		// request.
		EnableAdsButton(false);
		
		FyberSDKManager.DisplayOffer(OnSuccessfulAdCompletion);
	}
	
	private void OnSuccessfulAdCompletion(bool canGiveReward)
	{
		if (!canGiveReward) return;
		
		// A negative consumption adds wings; for example, a reward of 2 calls ConsumeLives(-2).
		SingletonManager.Progress.ConsumeLives(-numberOfWingsRewarded);
		SingletonManager.ProgressManager.UpdateProgress(false);

		GA.API.Design.NewEvent("Ads:Completed:Refill");
		
		GoogleAnalyticsHelper.LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory.Progress,
														"Wings",
														"RefillAds");
		
		GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Ads,
										"Completed",
										"Refill");
	}
	
    public void WarmupLabels()
	{
		// Does nothing when lives are not consumed.
		if (!SingletonManager.Progress.ShouldConsumeLives()) return;

		MiscUtils.WarmupLabel(titleLabel, Language.GetText(titleEmptyTextKey));
		MiscUtils.WarmupLabel(titleLabel, Language.GetText(titleSomeTextKey));
		MiscUtils.WarmupLabel(titleLabel, Language.GetText(titleFullTextKey));
		// Label warmups cover the title variants, the countdown digits and colon, the reward text
		// with a long number, and the price characters.
		MiscUtils.WarmupLabel(timeToNextCountLabel, "0123456789:");
		MiscUtils.WarmupLabel(adRewardLabel, Language.GetText("lifestatus.getwings", 1234567890));
		MiscUtils.WarmupLabel(refillPriceLabel, Language.GetText(refillFreeTextKey));
		MiscUtils.WarmupLabel(refillPriceLabel, "0123456789.,$€");

		if (staticLabelPrewarmers == null)
		{
			// Found once, inactive children included, and then reused on every warmup.
			staticLabelPrewarmers = gameObject.GetComponentsInChildren<PrewarmLabelOnGameStart>(true);
		}

		foreach (var prewarmer in staticLabelPrewarmers)
		{
			prewarmer.Prewarm();
		}
	}
}
