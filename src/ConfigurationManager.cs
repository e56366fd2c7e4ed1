/*
 * Keeps the game's configuration: parameter assets taken from the StateManager, plus server-sent
 * settings layered on top and saved in a local binary file. Load must run first, because it stores
 * the original economy asset that every LoadFromJson clones. Init then hooks progress syncs and
 * forces a server request. Refresh asks the server at most once per period of system uptime, with
 * one request in flight at a time. OnConfigReceived writes flags to PlayerPrefs, passes each
 * section to its subsystem through LoadFromJson and the extra managers, then saves everything so
 * the next Load can rebuild it offline.
 */
using System;
using System.IO;
using State;
using UnityEngine;

public static class ConfigurationManager
{
	/// <summary>
	/// Length of the no-request window after a successful update, in seconds of system uptime; 1800
	/// s is 30 minutes.
	/// </summary>
	private const int UpdatePeriodInSeconds = 1800;

	// Fields recognized by server
	private const string AbSeedKey = "abSeed";
	private const string AbSegmentKey = "code";
	private const string LastUpdateTimeKey = "lastUpdateTime";
	private const string LifeManagerKey = "wingsConfiguration";
	private const string CrashHelperKey = "exceptions";
	private const string OffersConfigurationKey = "offersManager";
	private const string InAppPurchasesManagerKey = "products";
	private const string EconomyParametersKey = "economyParameters";
	private const string TextOverridesKey = "textOverrides";

	/// <summary>
	/// Returns the copy made by Instantiate in each LoadFromJson, not the asset from the
	/// StateManager, so each reload starts from the original values before overrides are applied.
	/// </summary>
	public static EconomyParameters EconomyParameters
	{
		get
		{
			return cachedEconomyParameters;
		}
	}

	public static ProgressionParameters ProgressionParameters
	{
		get
		{
			return cachedProgressionParameters;
		}
	}

	public static MapData MapData
	{
		get
		{
			return cachedMapData;
		}
	}
	
	public static SpecialSkillParameters SpecialSkillParameters
	{
		get
		{
			return cachedSpecialSkillParameters;
		}
	}

	/// <summary>
	/// Stays -1 until a config with a seed is loaded, and is compared with the progress seed in
	/// ReloadConfigIfAbSeedChanged.
	/// </summary>
	static int abSeed = -1;
	static string abSegment = string.Empty;
	/// <summary>
	/// Starting one period below zero makes the first window check fail: with now = 0, the test 0
	/// &lt; -1800 + 1800 is false, so a request is sent.
	/// </summary>
	static int lastUpdateTime = -UpdatePeriodInSeconds;

	static EconomyParameters cachedEconomyParameters;
	static EconomyParameters originalEconomyParameters;
	static ProgressionParameters cachedProgressionParameters;
	static MapData cachedMapData;
	static SpecialSkillParameters cachedSpecialSkillParameters;

	/// <summary>
	/// Keeps at most one request in flight. Both callbacks clear it, and so does the early return
	/// in Refresh when there is no progress.
	/// </summary>
	static bool waitingForServer;

	static string ConfigurationPath
	{
		get
		{
			return Path.Combine(SingletonManager.DataPath, "config");
		}
	}

	static StateManager StateManager
	{
		get
		{
			// Looked up by tag on every access; the result is not cached.
			return SingletonManager.FindByTag("StateManager").GetComponent<StateManager>();
		}
	}

	public static LevelMode TestedLevelMode
	{
		get
		{
			// Kept in PlayerPrefs, so the mode survives restarts; defaults to Normal.
			return (LevelMode)PlayerPrefs.GetInt("level_mode", (int)LevelMode.Normal);
		}
		set
		{
			PlayerPrefs.SetInt("level_mode", (int)value);
		}
	}

	public static bool ShowCoinDoublerImmediately
	{
		get
		{
			return PlayerPrefs.GetInt("show_coin_doubler_immediately", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("show_coin_doubler_immediately", value ? 1 : 0);
		}
	}

	public static bool LoggingEnabled
	{
		get
		{
			return PlayerPrefs.GetInt("progress_log_enabled", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("progress_log_enabled", value ? 1 : 0);
		}
	}

	public static bool AnalyticsVerbose
	{
		get
		{
			// Defaults to 1, so verbose stays on unless the server turns it off.
			return PlayerPrefs.GetInt("analytics_verbose", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("analytics_verbose", value ? 1 : 0);
		}
	}

	public static int AnalyticsSampleFrequency
	{
		get
		{
			return PlayerPrefs.GetInt("analytics_sample_frequency", 100);
		}
		set
		{
			PlayerPrefs.SetInt("analytics_sample_frequency", value);
		}
	}

	private static int FullSyncPeriodInDays
	{
		get
		{
			return PlayerPrefs.GetInt("full_sync_period", 3);
		}
		set
		{
			PlayerPrefs.SetInt("full_sync_period", value);
		}
	}

	//
	// Date at which full sync is due
	//
	private static DateTime NextFullSyncTime
	{
		get
		{
			// With nothing stored, the default is a year in the past, so the first IsFullSyncDue
			// returns true.
			return SerializationUtils.ReadUtcTime(PlayerPrefs.GetString("next_full_sync_time",
				SerializationUtils.WriteUtcTime(DateTime.UtcNow.AddYears(-1))));
		}
		set
		{
			PlayerPrefs.SetString("next_full_sync_time", SerializationUtils.WriteUtcTime(value));
		}
	}

	public static bool AchievementsEnabled
	{
		get
		{
			return PlayerPrefs.GetInt("achievements_enabled", 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("achievements_enabled", value ? 1 : 0);
		}
	}
	
	//
	// Returns whether a full sync is due, and if so schedules the next one
	//
	public static bool IsFullSyncDue()
	{
		bool dueNow = NextFullSyncTime <= DateTime.UtcNow;
		if(dueNow)
		{
			// The next due time is counted from now, not from the old due time, so a long gap
			// yields one sync, not a run of them.
			NextFullSyncTime = DateTime.UtcNow.AddDays(FullSyncPeriodInDays);
		}

		return dueNow;
	}

	public static float SoftCollisionsEnergyCost
	{
		get
		{
			return PlayerPrefs.GetFloat("soft_collision_energy_cost", 0.2f);
		}
		
		set
		{
			PlayerPrefs.SetFloat("soft_collision_energy_cost", value);
		}
	}

	public static void Load(StateManager stateManager)
	{
		// Kept unmodified so each LoadFromJson can clone it again.
		originalEconomyParameters = stateManager.economyParameters;
		cachedEconomyParameters = originalEconomyParameters;
		cachedProgressionParameters = stateManager.progressionParameters;
		cachedMapData = stateManager.mapDataParameters;
		cachedSpecialSkillParameters = stateManager.specialSkillParameters;

		var jsonObject = new JSONObject();

		// With no file, LoadFromJson runs on an empty object, as if every field were absent.
		if(File.Exists(ConfigurationPath))
		{
			jsonObject = SerializationUtils.BinaryToJson(File.ReadAllBytes(ConfigurationPath));
		}

		try
		{
			LoadFromJson(jsonObject);
		}
		catch (MessageParsingException e)
		{
			Debug.LogError("Error loading cached config, fallback to defaults");
			Debug.LogException(e);
			// Erroneous cached config, load from scratch to avoid inconsistent configurations
			LoadFromJson(new JSONObject());
		}

		// Applies the stored flag at startup, before any server response arrives.
		GoogleAnalyticsHelper.Verbose = AnalyticsVerbose;
	}

	/// <summary>
	/// Shared by the cached file and the server response, which use the same keys, so both paths
	/// set up the subsystems the same way.
	/// </summary>
	static void LoadFromJson(JSONObject jsonObject)
	{
		// Client configurations

		cachedEconomyParameters = (EconomyParameters) UnityEngine.Object.Instantiate(originalEconomyParameters);
		abSeed = (int) jsonObject.GetField(AbSeedKey).n;
		abSegment = jsonObject.GetField(AbSegmentKey).str ?? string.Empty;

		Crashlytics.SetContext("abSegment", abSegment);
		// The build string gets "-" plus the segment appended only when the segment is non-empty.
		GA.SettingsGA.Build = "1.5.1722" + (String.IsNullOrEmpty(abSegment) ? string.Empty : "-" + abSegment);
		GoogleAnalyticsHelper.SetAbSegment(abSegment);

		if(SingletonManager.debug)
		{
			Debug.Log("GA version is " + GA.SettingsGA.Build);
		}


		// Server-driven configurations

		var lastUpdateTimeJson = jsonObject.GetField(LastUpdateTimeKey);
		if(!lastUpdateTimeJson.IsNull)
		{
			// Overwritten only when present, so a config without this key leaves the refresh
			// window as it was.
			lastUpdateTime = (int) lastUpdateTimeJson.n;
		}

		LifeManager.UpdateConfiguration(jsonObject.GetField(LifeManagerKey));
		CrashHelper.UpdateConfiguration(jsonObject.GetField(CrashHelperKey));
		OffersManager.UpdateConfiguration(jsonObject.GetField(OffersConfigurationKey));
		InAppPurchasesManager.UpdateConfiguration(jsonObject.GetField(InAppPurchasesManagerKey));
		EconomyParameters.UpdateConfiguration(jsonObject.GetField(EconomyParametersKey));
		Language.UpdateConfiguration(jsonObject.GetField(TextOverridesKey));
	}

	/// <summary>
	/// Writes the same keys LoadFromJson reads. For economy and text it stores only the server
	/// overrides, which are applied again on top of fresh copies at the next load.
	/// </summary>
	static void Save()
	{
		var jsonObject = new JSONObject();
		jsonObject.AddField(AbSeedKey, abSeed);
		jsonObject.AddField(AbSegmentKey, abSegment);
		jsonObject.AddField(LastUpdateTimeKey, lastUpdateTime);
		jsonObject.AddField(LifeManagerKey, LifeManager.SerializeConfiguration());
		jsonObject.AddField(CrashHelperKey, CrashHelper.SerializeConfiguration());
		jsonObject.AddField(OffersConfigurationKey, OffersManager.SerializeConfiguration());
		jsonObject.AddField(InAppPurchasesManagerKey, InAppPurchasesManager.SerializeConfiguration());
		jsonObject.AddField(EconomyParametersKey, EconomyParameters.ServerOverrides);
		jsonObject.AddField(TextOverridesKey, Language.ServerOverrides);

		File.WriteAllBytes(ConfigurationPath, SerializationUtils.JsonToBinary(jsonObject));
	}

	public static void Init()
	{
		// Every progress sync checks whether the seed in progress still matches the one this
		// config was fetched for.
		Messenger.syncProgress += ReloadConfigIfAbSeedChanged;
		Refresh(true);
	}

	private static void ReloadConfigIfAbSeedChanged(bool progressChanged)
	{
		GameProgress currentProgress = StateManager.ProgressManager.CurrentProgress;
		if(currentProgress == null)
		{
			Debug.LogError("No GameProgress in ConfigurationManager::ReloadConfigIfAbSeedChanged");
			return;
		}

		if(abSeed != currentProgress.abSeed)
		{
			// A seed mismatch forces a request, bypassing the 30-minute window.
			Refresh(true);
		}
	}

	public static void Refresh(bool force = false)
	{
		if(force)
		{
			// Resetting to the initial value makes the window check fail, exactly as on first run.
			lastUpdateTime = -UpdatePeriodInSeconds;
		}

		var now = RealTimeQuery.SystemUptimeInSeconds;
		// Both bounds must hold to skip. With lastUpdateTime = 1000, now = 2000 is skipped (2000 <
		// 2800), while now = 3000 sends a request. If uptime is below lastUpdateTime, as after a
		// reboot, a request is also sent.
		if((lastUpdateTime <= now) && (now < lastUpdateTime + UpdatePeriodInSeconds))
		{
			return;
		}

		// A call made while a request is pending does nothing and is not queued.
		if(!waitingForServer)
		{
			waitingForServer = true;

			GameProgress currentProgress = StateManager.ProgressManager.CurrentProgress;
			if(currentProgress == null)
			{
				Debug.LogError("No GameProgress in ConfigurationManager::Refresh");
				waitingForServer = false;
				return;
			}

			// The request carries the progress seed, not the cached abSeed, which LoadFromJson
			// then replaces with the seed from the response.
			SingletonManager.ServerConnector.GetClientConfig(currentProgress.abSeed, OnConfigReceived, OnConfigFailed);
		}
	}

	public enum LevelMode
	{
		Normal,
		EndlessOnly,
		PreferStunts
	}

	private static void OnConfigReceived(JSONObject response)
	{
		// Cleared first, so even if a later step throws, the next Refresh can send a new request.
		waitingForServer = false;

		if(response == null)
		{
			// Throws before lastUpdateTime is updated, so the next Refresh tries again.
			throw new MessageParsingException();
		}

		LoggingEnabled = response.GetField("progressLoggingEnabled").b;
		AnalyticsVerbose = response.GetBool("analyticsVerbose", true);

		if(response.HasField("analyticsSampleFrequency"))
		{
			// Changed only when present, otherwise the stored frequency stays; the float is
			// truncated to int.
			AnalyticsSampleFrequency = (int) response.GetField("analyticsSampleFrequency").f;
		}

		GoogleAnalyticsHelper.Verbose = AnalyticsVerbose;

		var fullSyncPeriodInDaysField = response.GetField("fullSyncPeriodInDays");
		// Only a numeric field changes the period; anything else keeps the stored value.
		if(fullSyncPeriodInDaysField.type == JSONObject.Type.NUMBER)
		{
			FullSyncPeriodInDays = (int) fullSyncPeriodInDaysField.n;
		}

		if(response.HasField("softCollisionEnergyCost"))
		{
			SoftCollisionsEnergyCost = response.GetField("softCollisionEnergyCost").f;
		}

		HandleLevelMode(response);

		// Unlike sample frequency, these two fall back to false when the field is missing.
		ShowCoinDoublerImmediately = response.GetBool("showCoinDoublerImmediately", false);
		AchievementsEnabled = response.GetBool("achievementsEnabled", false);

		LoadFromJson(response);

		CrashHelper.ConfigurationReceivedFromServer();
		MapBottlesManager.UpdateConfiguration(response.GetField("bottlesConfiguration"));
		DailyRewardManager.UpdateConfiguration(response.GetField("dailyRewardConfiguration"));
		LevelManager.UpdateConfiguration(response.GetField("raceConfigurations"));
		// Uptime is recorded only after every section is applied, which opens the no-request
		// window; Save then persists this response.
		lastUpdateTime = RealTimeQuery.SystemUptimeInSeconds;
		Save();

		// While the game is not yet up and running, the daily reward check and the update notice
		// are skipped.
		if(StateManager.UpAndRunning)
		{
			SingletonManager.StateManager.ShowDailyRewardIfNeeded();
			SingletonManager.StateManager.messenger.ConfigurationUpdated();
		}
	}

	private static void HandleLevelMode(JSONObject response)
	{
		var oldLevelMode = TestedLevelMode;
		if(response.HasField("levelMode"))
		{
			// Starts as Normal, which is the value kept if the call leaves it unchanged.
			LevelMode newMode = LevelMode.Normal;
			SerializationUtils.StoreEnumIfValid(response.GetField("levelMode"), ref newMode);
			
			// Endless mode or stunts are only applied for beginners
			if(newMode == LevelMode.EndlessOnly || newMode == LevelMode.PreferStunts)
			{
				// For a player who is not a beginner, EndlessOnly and PreferStunts are ignored and
				// the stored mode stays.
				if(StateManager.ProgressManager.CurrentProgress.IsBeginner)
				{
					UpdateModeAndRefresh(newMode, oldLevelMode);
				}
			}
			else if(newMode == LevelMode.Normal)
			{
				UpdateModeAndRefresh(newMode, oldLevelMode);
			}
		}
	}

	private static void UpdateModeAndRefresh(LevelMode newMode, LevelMode oldLevelMode)
	{
		// The stored mode is written, and the map refreshed, only when the mode actually changes.
		// The map refresh also needs the game running and the map initialised.
		if(oldLevelMode != newMode)
		{
			TestedLevelMode = newMode;
			if(StateManager.UpAndRunning && SingletonManager.StateManager.MenuManager.map3D.Initialized)
			{
				SingletonManager.StateManager.MenuManager.map3D.RefreshEverything();
			}
		}
	}

	private static void OnConfigFailed(string message)
	{
		// A failure changes only the flag; lastUpdateTime stays, so the next Refresh retries. The
		// message is logged only in debug builds.
		waitingForServer = false;

		if(SingletonManager.debug)
		{
			Debug.LogWarning("Failed to refresh configuration from server: " + message);
		}
	}
}
