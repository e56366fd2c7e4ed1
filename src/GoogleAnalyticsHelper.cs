// The game's front to Google Analytics (the GoogleAnalyticsV3 plug-in): it turns the game's categories,
// levels and purchases into the plug-in's screen, event, timing and transaction hits. Hits passed with
// hit: false are detail, sent only while the server asks for verbose analytics.
public static class GoogleAnalyticsHelper
{
	public static bool Verbose { get; set; }

	public static void LogScreen(string screenName)
	{
		GoogleAnalyticsV3.instance.LogScreen(screenName);
	}

	public static void LogEvent(GoogleAnalyticsCategory category, string action, string label = null, long? value = null, bool hit = true)
	{
		if (hit || Verbose)
			GoogleAnalyticsV3.instance.LogEvent(category.ToString(), action, label ?? string.Empty, value ?? 0L);
	}

	// The event with the player's experience level as its value, and the total playtime so far as a timing.
	public static void LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory category, string action, string label, bool hit = true)
	{
		GameProgress progress = SingletonManager.Progress;
		if (progress == null)
		{
			LogEvent(category, action, label, null, hit);
			return;
		}
		LogEvent(category, action, label, progress.GetCurrentLevel(), hit);
		LogTiming(category, progress.GetTotalPlayTime() * 1000L, action, label, hit);
	}

	public static void LogTiming(GoogleAnalyticsCategory category, long milliseconds, string name, string label = null, bool hit = true)
	{
		if (hit || Verbose)
			GoogleAnalyticsV3.instance.LogTiming(category.ToString(), milliseconds, name, label ?? string.Empty);
	}

	// An event whose label is the value's bucket ("100-199", ">=10000"), to read a distribution off the event counts.
	public static void LogDistribution(GoogleAnalyticsCategory category, string name, int value, int bucketSize, int maximum, bool hit = true)
	{
		string bucket;
		if (value >= maximum)
			bucket = ">=" + maximum;
		else if (value < 0)
			bucket = "<0";
		else if (bucketSize <= 1)
			bucket = value.ToString();
		else
		{
			int low = value / bucketSize * bucketSize;
			bucket = low + "-" + (low + bucketSize - 1);
		}
		LogEvent(category, name, bucket, null, hit);
	}

	public static void LogPurchase(string transactionId, string productId, string title, double price, string currencyCode)
	{
		GoogleAnalyticsV3.instance.LogTransaction(transactionId, title + " (" + productId + ")", price, 0.0, 0.0, currencyCode);
	}

	public static void LogStartSession()
	{
		GoogleAnalyticsV3.instance.StartSession();
	}

	public static void ForceSubmit()
	{
		GoogleAnalyticsV3.instance.DispatchHits();
	}

	public static string GetLevelTrackingName(LevelIdentifier level)
	{
		return level.levelType + ":" + level.levelName;
	}

	// The session's custom dimensions (A/B segment, account age, level and bird, Facebook membership, invalid purchase):
	// the plug-in stand-in takes none, so they are not kept.
	public static void SetAbSegment(string abSegment)
	{
	}

	public static void SetAccountAge(int registrationDay)
	{
	}

	public static void SetLevelData(LevelIdentifier level, BirdType bird)
	{
	}

	public static void MarkFacebookMembership()
	{
	}

	public static void MarkInvalidPurchase()
	{
	}
}
