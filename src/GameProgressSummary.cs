/*
 * Summarizes a game's progress (coins, keys, experience, version and last update time) together
 * with the platform accounts it belongs to. One constructor reads the summary from a JSON object
 * and the other takes a snapshot of the current GameProgress. Both fill the same read-only fields,
 * which UpdateTimeKey and IsEmpty then interpret for display.
 */
using System;
using System.Collections.Generic;

public class GameProgressSummary
{
	public readonly IList<PlatformId> platformIds;

	public readonly string playerId;

	public readonly string version;

	public readonly int coins;

	public readonly int keys;

	public readonly int experience;

	public readonly DateTime updateTime;

	/// <summary>
	/// Tick zero in UTC marks an unknown update time, and UpdateTimeKey shows Language.Empty for it
	/// instead of a time-ago text.
	/// </summary>
	private static readonly DateTime EmptyTime = new DateTime(0L, DateTimeKind.Utc);

	public TextKey UpdateTimeKey
	{
		get
		{
			return (!(this.updateTime == EmptyTime)) ? Language.GetFriendlyTimeAgo(DateTime.UtcNow - this.updateTime) : Language.Empty;
		}
	}

	public bool IsEmpty
	{
		get
		{
			// A null version does not compare equal to string.Empty, so a summary with a null
			// version never counts as empty.
			return this.coins == 0 && this.keys == 0 && this.experience == 0 && this.version == string.Empty;
		}
	}

	public GameProgressSummary(JSONObject jsonObject)
	{
		this.platformIds = PlatformId.ParsePlatformIds(jsonObject.GetField("platformIds"));
		this.playerId = jsonObject.GetField("playerId").str;
		this.version = jsonObject.GetField("version").str;
		this.coins = (int)jsonObject.GetField("coins").n;
		this.keys = (int)jsonObject.GetField("keys").n;
		this.experience = (int)jsonObject.GetField("experience").n;
		// A missing updateTime string becomes "0", so ReadUtcTime returns the EmptyTime tick
		// instead of falling back to the current time.
		this.updateTime = SerializationUtils.ReadUtcTime(jsonObject.GetField("updateTime").str ?? "0");
	}

	/// <summary>
	/// The platform ids are copied into a new list, so later changes to the source sequence don't
	/// reach this summary; playerId is not set here and stays null.
	/// </summary>
	public GameProgressSummary(GameProgress currentProgress, IEnumerable<PlatformId> platformIds, DateTime lastUpdateTime)
	{
		this.platformIds = new List<PlatformId>(platformIds);
		this.version = currentProgress.Version;
		this.coins = currentProgress.Coins;
		this.keys = currentProgress.Keys;
		this.experience = currentProgress.Experience;
		this.updateTime = lastUpdateTime;
	}
}
