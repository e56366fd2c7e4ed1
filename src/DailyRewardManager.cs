using System;

// The daily reward's saved state: the last server day on which the reward was offered. The reward is offered once a
// day while the server enables it (dailyRewardConfiguration) and the server time is known.
public class DailyRewardManager : ISerializeJSON<DailyRewardManager>
{
	private const string LastRewardDayKey = "lastRewardDay";
	private const int SecondsPerDay = 24 * 3600;

	private static bool rewardEnabled;

	private long lastRewardDay;

	public DailyRewardManager()
	{
	}

	public DailyRewardManager(JSONObject jsonObject)
	{
		Deserialize(jsonObject);
	}

	// Only the map and the bird selection show the reward; elsewhere it waits for them.
	public bool ShouldShowDailyReward()
	{
		long? now = SingletonManager.TimeManager.ApproximateTimeSinceEpoch;
		State.StateId state = SingletonManager.StateManager.StateId;
		if (!rewardEnabled || !now.HasValue || now.Value / SecondsPerDay <= lastRewardDay || (state != State.StateId.Map && state != State.StateId.BirdSelection))
			return false;

		lastRewardDay = now.Value / SecondsPerDay;
		SingletonManager.ProgressManager.SaveProgressState(true);
		return true;
	}

	public void Deserialize(JSONObject jsonObject)
	{
		string day = jsonObject.GetField(LastRewardDayKey).str;
		lastRewardDay = day == null ? 0 : Int64.Parse(day);
	}

	public JSONObject Serialize()
	{
		return SerializeDiff(null);
	}

	public JSONObject SerializeDiff(DailyRewardManager reference)
	{
		JSONObject json = new JSONObject();
		if (reference == null || reference.lastRewardDay != lastRewardDay)
			json.AddField(LastRewardDayKey, lastRewardDay.ToString());
		return json;
	}

	public static void UpdateConfiguration(JSONObject configJson)
	{
		rewardEnabled = configJson.IsObject;
	}
}
