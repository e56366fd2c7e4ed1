/*
 * Wraps the ad plugin in a singleton to request, track and show rewarded video offers and
 * interstitials. Start publishes the instance and subscribes to the plugin callbacks. StartPlugin
 * then resets state and schedules a first offers request five seconds later, and resuming the app
 * repeats this unless an ad is showing. Offer responses set the shared availability flags, fire
 * the pending completion handlers once and, when nothing is available, schedule retries a minute
 * apart. A finished video reports to the caller, blocks interstitials for 180 seconds and triggers
 * a fresh request.
 */
using System;
using JetBrains.Annotations;
using SponsorPay;
using UnityEngine;

public class FyberSDKManager : MonoBehaviour
{
	/// <summary>
	/// Set in Start. The static methods dereference it without a null check, so they must not run
	/// before Start; only OffersAvailable tolerates null.
	/// </summary>
	private static FyberSDKManager instance = null;

	private const string DevAppId = "YOUR_DEV_APP_ID";

	private const string DevSecurityToken = "YOUR_DEV_SECURITY_TOKEN";

	private const string AppId = "YOUR_APP_ID";

	private const string SecurityToken = "YOUR_SECURITY_TOKEN";

	private const int RequestRetryLimit = 3;

	private const int InitialRequestDelay = 5;

	private const int TimeBetweenRequests = 60;

	private const int MinimumTimeBetweenRefreshRequests = 600;

	private const float minimumTimeForInterstitial = 180f;

	private SponsorPayPlugin sponsorPayPlugin;

	private bool offersAvailable;

	private bool serverResponded;

	/// <summary>
	/// True while a video or interstitial is on screen, so the resume that follows closing the ad
	/// does not restart the plugin and wipe the offer state.
	/// </summary>
	private bool brandEngageStarted;

	/// <summary>
	/// Handle of the pending delayed request, null when none is pending; RefreshOffersIfNeeded
	/// relies on that null to avoid stacking requests.
	/// </summary>
	private ICancellable requestOffers;

	private Action<bool> successfulCompletionHandler;

	/// <summary>
	/// Reset only in StartPlugin, so at most three retries follow each plugin start.
	/// </summary>
	private int requestRetryCounter;

	private float lastRefreshTime;

	private float lastRewardedVideoTimeStamp;

	/// <summary>
	/// Every RequestOffers caller adds a handler, and all of them fire once on the next response or
	/// error before the list is cleared.
	/// </summary>
	private event Action<bool> requestOffersCompletionHandler;

	private event Action<bool> interstitialRequestHandler;

	public static bool OffersAvailable
	{
		get
		{
			// Reset by each request, so offers seen earlier are hidden until the server answers
			// again.
			return instance != null && instance.serverResponded && instance.offersAvailable;
		}
	}

	[UsedImplicitly]
	private void Start()
	{
		instance = this;
		UnityEngine.Object.DontDestroyOnLoad(this);
		sponsorPayPlugin = SponsorPayPluginMonoBehaviour.PluginInstance;
		sponsorPayPlugin.OnNativeExceptionReceived += OnNativeExceptionReceived;
		sponsorPayPlugin.OnBrandEngageRequestResponseReceived += OnBrandEngageResponseReceived;
		sponsorPayPlugin.OnBrandEngageRequestErrorReceived += OnBrandEngageErrorReceived;
		sponsorPayPlugin.OnBrandEngageResultReceived += OnBrandEngageResultReceived;
		sponsorPayPlugin.OnInterstitialRequestResponseReceived += OnSpInterstitialResponseReceived;
		sponsorPayPlugin.OnInterstitialStatusCloseReceived += OnSpInterstitialStatusReceived;
		sponsorPayPlugin.OnInterstitialStatusErrorReceived += OnSpInterstitialStatusReceived;
		CookiesEnabler.AcceptCookies();
		StartPlugin();
	}

	[UsedImplicitly]
	private void OnApplicationPause(bool pauseStatus)
	{
		// Runs on resume (pauseStatus false) and restarts the plugin, cancelling any pending
		// retry.
		if (!pauseStatus && !brandEngageStarted)
		{
			StartPlugin();
		}
	}

	private void StartPlugin()
	{
		offersAvailable = false;
		serverResponded = false;
		sponsorPayPlugin.Start(AppId, SingletonManager.AccountManager.DeviceId, SecurityToken);
		// Cancelling first stops a pending retry from also firing next to the new delayed request.
		CancelDelayedOffersRequest();
		requestRetryCounter = 0;
		requestOffers = SingletonManager.TimeManager.NotifyAfter(5f, delegate
		{
			RequestOffers();
		});
		if (SingletonManager.debug)
		{
			Debug.Log("Starting Fyber plugin!");
		}
	}

	private void CancelDelayedOffersRequest()
	{
		if (requestOffers != null)
		{
			requestOffers.Cancel();
			requestOffers = null;
		}
	}

	public static void RefreshOffersIfNeeded()
	{
		// With the last refresh at 100 s, a call at 650 s does nothing and a call at 701 s
		// requests offers.
		if (instance.requestOffers == null && RealTime.time > instance.lastRefreshTime + 600f)
		{
			RequestOffers();
		}
	}

	public static void RequestOffers(Action<bool> onResponse = null)
	{
		instance.CancelDelayedOffersRequest();
		instance.requestOffersCompletionHandler += onResponse;
		instance.serverResponded = false;
		instance.lastRefreshTime = RealTime.time;
		instance.sponsorPayPlugin.RequestBrandEngageOffers();
		if (SingletonManager.debug)
		{
			Debug.Log("Requesting video ads!");
		}
	}

	public static void RequestInterstitial(Action<bool> onResponse)
	{
		// Allowed if no video has finished yet or 180 s have passed: a video finished at 1000 s
		// blocks calls until 1180 s, and a blocked call never invokes onResponse.
		if (instance.lastRewardedVideoTimeStamp <= 0f || !(RealTime.time < instance.lastRewardedVideoTimeStamp + 180f))
		{
			if (SingletonManager.debug)
			{
				Debug.Log("Requesting interstitial!");
			}
			// Assignment replaces any earlier handler, so only the latest caller hears the
			// response.
			instance.interstitialRequestHandler = onResponse;
			instance.sponsorPayPlugin.RequestInterstitialAds();
		}
	}

	private void OnSpInterstitialResponseReceived(bool adsAvailable)
	{
		if (this.interstitialRequestHandler != null)
		{
			this.interstitialRequestHandler(adsAvailable);
		}
		// Cleared so that a later response does not reach a caller that has already been answered.
		this.interstitialRequestHandler = null;
	}

	public static void ShowInterstitial()
	{
		instance.brandEngageStarted = true;
		instance.sponsorPayPlugin.ShowInterstitialAd();
	}

	private void OnSpInterstitialStatusReceived(string message)
	{
		instance.brandEngageStarted = false;
	}

	public static void DisplayOffer(Action<bool> onSuccess)
	{
		instance.successfulCompletionHandler = onSuccess;
		instance.brandEngageStarted = true;
		GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Ads, "Fyber", "Start");
		instance.sponsorPayPlugin.StartBrandEngage();
	}

	private void OnBrandEngageResponseReceived(bool offersAvailable)
	{
		this.offersAvailable = offersAvailable;
		serverResponded = true;
		if (this.requestOffersCompletionHandler != null)
		{
			this.requestOffersCompletionHandler(offersAvailable);
			this.requestOffersCompletionHandler = null;
		}
		if (SingletonManager.debug)
		{
			Debug.Log("SponsorPay brand engage offers available: " + offersAvailable);
		}
		// After a "none available" answer a new request is scheduled 60 s later, and the counter
		// stops this after three retries (counts 0, 1 and 2).
		if (!offersAvailable && requestRetryCounter < 3)
		{
			CancelDelayedOffersRequest();
			requestOffers = SingletonManager.TimeManager.NotifyAfter(60f, delegate
			{
				RequestOffers();
			});
			requestRetryCounter++;
		}
	}

	private void OnBrandEngageErrorReceived(string message)
	{
		if (SingletonManager.debug)
		{
			Debug.LogError("SponsorPay error received: " + message);
		}
		GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Ads, "Errors", "VideoRequest->" + message);
		serverResponded = true;
		offersAvailable = false;
		if (this.requestOffersCompletionHandler != null)
		{
			this.requestOffersCompletionHandler(false);
			this.requestOffersCompletionHandler = null;
		}
	}

	private void OnBrandEngageResultReceived(string message)
	{
		brandEngageStarted = false;
		if (SingletonManager.debug)
		{
			Debug.Log("SponsorPay result received: " + message);
		}
		// Matches substrings without case: "CLOSE_FINISHED" counts as Complete, "ERROR" as Error,
		// anything else as Canceled, and finish takes precedence over error.
		bool finished = message.ToLower().Contains("finish");
		bool failed = message.ToLower().Contains("error");
		string outcome = ((!finished) ? ((!failed) ? "Canceled" : "Error") : "Complete");
		GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Ads, "Fyber", outcome);
		if (finished)
		{
			// This timestamp starts the 180 s interstitial block checked in RequestInterstitial.
			lastRewardedVideoTimeStamp = RealTime.time;
		}
		switch (message)
		{
		case "CLOSE_FINISHED":
			if (SingletonManager.debug)
			{
				Debug.Log("SponsorPay: User watched the video, rewarded with 2 wings.");
			}
			break;
		case "CLOSE_ABORTED":
			if (SingletonManager.debug)
			{
				Debug.Log("SponsorPay: User has skipped the video.");
			}
			break;
		case "ERROR":
			Debug.LogError("SponsorPay: There was a error in OnMBEResultReceived");
			break;
		}
		if (this.successfulCompletionHandler != null)
		{
			this.successfulCompletionHandler(finished);
			this.successfulCompletionHandler = null;
		}
		// Every result triggers a new request, but the retry counter is not reset here.
		RequestOffers();
	}

	private void OnNativeExceptionReceived(string message)
	{
		if (SingletonManager.debug)
		{
			Debug.LogError("SponsorPay native error received: " + message);
		}
		GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Ads, "Errors", "Native->" + message);
	}
}
