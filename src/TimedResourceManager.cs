/*
 * Tracks a resource that refills by one unit every ResourceGenerationTimeInSeconds up to a
 * maximum, keeping the amount at the last checkpoint plus readings of two clocks: system uptime
 * and absolute time. Reading ResourceAmount compares both clocks' elapsed time to decide which to
 * trust, and ConsumeResources subtracts and sets a new checkpoint. The checkpoint can be saved and
 * restored as JSON.
 */
using System;
using UnityEngine;

public abstract class TimedResourceManager<T> : ISerializeJSON<T>
{
	private const string LastResourceAmountKey = "lastResourceAmount";

	private const string LastSystemUptimeKey = "lastSystemUptime";

	private const string LastUtcTimeKey = "lastUtcTime";

	private float lastResourceAmount;

	private int lastSystemUptime;

	private int lastUtcTime;

	protected abstract int MaximumResourceAmount { get; }

	protected abstract int ResourceGenerationTimeInSeconds { get; }

	public float ResourceAmount
	{
		get
		{
			int systemUptimeInSeconds = RealTimeQuery.SystemUptimeInSeconds;
			int absoluteTimeInSeconds = RealTimeQuery.AbsoluteTimeInSeconds;
			int uptimeElapsed = systemUptimeInSeconds - lastSystemUptime;
			int utcTimeElapsed = absoluteTimeInSeconds - lastUtcTime;
			// When the clocks agree within 10 seconds, the amount comes from uptime and no
			// checkpoint is written.
			if (Math.Abs(uptimeElapsed - utcTimeElapsed) < 10)
			{
				return UnadjustedResourceAmount(uptimeElapsed);
			}
			// If the clocks disagree but uptime did not fall back by 60 seconds or more, uptime is
			// trusted and the absolute time baseline moves by the same amount, so a changed wall
			// clock adds or removes nothing.
			if (uptimeElapsed > -60)
			{
				lastResourceAmount = UnadjustedResourceAmount(uptimeElapsed);
				lastSystemUptime = systemUptimeInSeconds;
				lastUtcTime = lastUtcTime + uptimeElapsed;
				return lastResourceAmount;
			}
			// Uptime falling back more than 60 seconds, as after a restart, leaves absolute time
			// as the only usable measure.
			lastResourceAmount = UnadjustedResourceAmount(utcTimeElapsed);
			lastSystemUptime = systemUptimeInSeconds;
			lastUtcTime = absoluteTimeInSeconds;
			return lastResourceAmount;
		}
	}

	protected TimedResourceManager(float lastResourceAmount)
	{
		this.lastResourceAmount = ((!float.IsNaN(lastResourceAmount) && !float.IsInfinity(lastResourceAmount)) ? lastResourceAmount : 0f);
		lastSystemUptime = RealTimeQuery.SystemUptimeInSeconds;
		lastUtcTime = RealTimeQuery.AbsoluteTimeInSeconds;
	}

	protected TimedResourceManager()
	{
	}

	public bool ConsumeResources(int resourcesToConsume)
	{
		float resourceAmount = ResourceAmount;
		if (resourceAmount < (float)resourcesToConsume)
		{
			return false;
		}
		lastResourceAmount = Mathf.Clamp(resourceAmount - (float)resourcesToConsume, 0f, MaximumResourceAmount);
		int systemUptimeInSeconds = RealTimeQuery.SystemUptimeInSeconds;
		lastUtcTime += systemUptimeInSeconds - lastSystemUptime;
		lastSystemUptime = systemUptimeInSeconds;
		return true;
	}

	private float UnadjustedResourceAmount(float timeElapsed)
	{
		// Example: with 300 seconds per unit, 2.0 stored and 600 seconds elapsed, the result is
		// 4.0, clamped to the range from 0 to the maximum.
		return Mathf.Clamp(lastResourceAmount + timeElapsed / (float)ResourceGenerationTimeInSeconds, 0f, MaximumResourceAmount);
	}

	public virtual void Deserialize(JSONObject jsonObject)
	{
		lastResourceAmount = jsonObject.GetField("lastResourceAmount").n;
		lastResourceAmount = ((!float.IsNaN(lastResourceAmount) && !float.IsInfinity(lastResourceAmount)) ? lastResourceAmount : 0f);
		lastSystemUptime = int.Parse(jsonObject.GetField("lastSystemUptime").str);
		lastUtcTime = int.Parse(jsonObject.GetField("lastUtcTime").str);
	}

	public virtual JSONObject Serialize()
	{
		JSONObject jSONObject = new JSONObject();
		jSONObject.AddField("lastResourceAmount", lastResourceAmount);
		jSONObject.AddField("lastSystemUptime", lastSystemUptime.ToString());
		jSONObject.AddField("lastUtcTime", lastUtcTime.ToString());
		return jSONObject;
	}

	public JSONObject SerializeDiff(T reference)
	{
		return Serialize();
	}
}
