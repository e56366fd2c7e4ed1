/// <summary>
/// Supplies the life settings for a timed resource manager: the base class works from
/// MaximumResourceAmount and ResourceGenerationTimeInSeconds, which map here to MaximumLifeCount
/// and LifeRecoveryTimeInSeconds. The nested Configuration is a single static instance shared by
/// every LifeManager. UpdateConfiguration overwrites its three fields from JSON, and any value of
/// zero or below falls back to a default of 5 lives, 3 stunt retries or 900 seconds (15 minutes)
/// per recovered life. SerializeConfiguration writes the raw fields, so an unset value is written
/// as 0 rather than as its default. MaximumLifeCount adds the progress's ExtraWings only while a
/// level is playing and both the progress manager and the progress exist. One constructor passes a
/// last resource amount to the base class, and the other restores state through Deserialize.
/// </summary>
public sealed class LifeManager : TimedResourceManager<LifeManager>
{
	private class Configuration : ISerializeJSON<Configuration>
	{
		private const int DefaultMaximumLifeCount = 5;

		private const int DefaultMaximumRetries = 3;

		private const int DefaultLifeRecoveryTimeInSeconds = 900;

		private const string MaximumLifeCountKey = "maximumLifeCount";

		private const string MaximumRetriesKey = "maximumRetryCount";

		private const string LifeRecoveryTimeInSecondsKey = "lifeRecoveryTimeInSeconds";

		private int maximumLifeCount;

		private int maximumRetries;

		private int lifeRecoveryTimeInSeconds;

		public int MaximumLives
		{
			get
			{
				return (this.maximumLifeCount > 0) ? this.maximumLifeCount : 5;
			}
		}

		public int MaximumRetries
		{
			get
			{
				return (this.maximumRetries > 0) ? this.maximumRetries : 3;
			}
		}

		public int LifeRecoveryInSeconds
		{
			get
			{
				return (this.lifeRecoveryTimeInSeconds > 0) ? this.lifeRecoveryTimeInSeconds : 900;
			}
		}

		public void Deserialize(JSONObject jsonObject)
		{
			this.maximumLifeCount = (int)jsonObject.GetField("maximumLifeCount").n;
			this.lifeRecoveryTimeInSeconds = (int)jsonObject.GetField("lifeRecoveryTimeInSeconds").n;
			this.maximumRetries = (int)jsonObject.GetField("maximumRetryCount").n;
		}

		public JSONObject Serialize()
		{
			return this.SerializeDiff(null);
		}

		public JSONObject SerializeDiff(Configuration reference)
		{
			JSONObject jSONObject = new JSONObject();
			jSONObject.AddField("maximumRetryCount", this.maximumRetries);
			jSONObject.AddField("maximumLifeCount", this.maximumLifeCount);
			jSONObject.AddField("lifeRecoveryTimeInSeconds", this.lifeRecoveryTimeInSeconds);
			return jSONObject;
		}
	}

	private static readonly Configuration Config = new Configuration();

	public static int MaximumLifeCount
	{
		get
		{
			int extraWings = 0;
			if (LevelManager.IsPlaying && SingletonManager.ProgressManager != null && SingletonManager.Progress != null)
			{
				extraWings = SingletonManager.Progress.ExtraWings;
			}
			return Config.MaximumLives + extraWings;
		}
	}

	public static int MaximumStuntRetries
	{
		get
		{
			return Config.MaximumRetries;
		}
	}

	public static int LifeRecoveryTimeInSeconds
	{
		get
		{
			return Config.LifeRecoveryInSeconds;
		}
	}

	protected override int MaximumResourceAmount
	{
		get
		{
			return MaximumLifeCount;
		}
	}

	protected override int ResourceGenerationTimeInSeconds
	{
		get
		{
			return LifeRecoveryTimeInSeconds;
		}
	}

	public static void UpdateConfiguration(JSONObject configJson)
	{
		Config.Deserialize(configJson);
	}

	public static JSONObject SerializeConfiguration()
	{
		return Config.Serialize();
	}

	public LifeManager(float lastResourceAmount)
		: base(lastResourceAmount)
	{
	}

	public LifeManager(JSONObject jsonObject)
	{
		Deserialize(jsonObject);
	}
}
