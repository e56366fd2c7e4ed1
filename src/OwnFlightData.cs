/*
 * Records the player's best flight on a level: level version, score, distance or time, stars or
 * trophies, replay string and bird type, with conversion to and from JSON. The score orders
 * results across level kinds. The negative constants mark levels that are not yet played, with
 * lower values for less revealed levels. Played levels score 0 or more through the EndlessLevel,
 * StuntLevel and RacingLevel factories. SerializeDiff writes the whole record only when the score
 * or the stars changed.
 */
using System;
using System.Globalization;
using UnityEngine;

internal class OwnFlightData : ISerializeJSON<OwnFlightData>
{
	public const float PlayedLevelScore = 0f;

	public const float UnlockedLevelScore = -10f;

	public const float RevealedUnlockableLevelScore = -20f;

	public const float RevealedLockedLevelScore = -50f;

	public const float UnrevealedLevelScore = -100f;

	/// <summary>
	/// Time cap in seconds: racing and stunt scores are this cap minus the flight time, so faster
	/// flights score higher.
	/// </summary>
	public const float UnlistedTime = 3600f;

	/// <summary>
	/// Weight per star in stunt scores. It exceeds the largest time difference within UnlistedTime,
	/// so one more star always ranks higher.
	/// </summary>
	public const float StarScore = 10000f;

	public int levelVersion;

	public float score;

	public float distance;

	public float timeInSeconds;

	public string replay;

	public int starsAchieved;

	public BirdType birdType;

	public int Trophies
	{
		get
		{
			return this.starsAchieved;
		}
		set
		{
			this.starsAchieved = value;
		}
	}

	public OwnFlightData()
	{
		this.score = UnrevealedLevelScore;
		this.replay = string.Empty;
		this.starsAchieved = 0;
		this.birdType = BirdType.Undefined;
	}

	public static OwnFlightData EndlessLevel(int levelVersion, float distance, string replay, BirdType birdType)
	{
		OwnFlightData ownFlightData = new OwnFlightData();
		ownFlightData.levelVersion = levelVersion;
		ownFlightData.score = distance;
		ownFlightData.distance = distance;
		ownFlightData.replay = replay;
		ownFlightData.birdType = birdType;
		return ownFlightData;
	}

	public static OwnFlightData StuntLevel(int levelVersion, float timeInSeconds, int starsAchieved, string replay, BirdType birdType)
	{
		OwnFlightData ownFlightData = new OwnFlightData();
		ownFlightData.levelVersion = levelVersion;
		// Example: 45 seconds with 2 stars gives 3600 - 45 + 20000 = 23555, and
		// ScoreToStarsAchieved(23555) returns 2. The star count can be recovered this way only
		// while timeInSeconds stays between 0 and 3600.
		ownFlightData.score = UnlistedTime - timeInSeconds + 10000f * (float)starsAchieved;
		ownFlightData.timeInSeconds = timeInSeconds;
		ownFlightData.starsAchieved = starsAchieved;
		ownFlightData.replay = replay;
		ownFlightData.birdType = birdType;
		return ownFlightData;
	}

	public static float RacingScore(float timeInSeconds)
	{
		return UnlistedTime - timeInSeconds;
	}

	public static OwnFlightData RacingLevel(int levelVersion, float timeInSeconds, int trophies, string replay, BirdType birdType)
	{
		OwnFlightData ownFlightData = new OwnFlightData();
		ownFlightData.levelVersion = levelVersion;
		ownFlightData.score = RacingScore(timeInSeconds);
		ownFlightData.timeInSeconds = timeInSeconds;
		ownFlightData.Trophies = trophies;
		ownFlightData.replay = replay;
		ownFlightData.birdType = birdType;
		return ownFlightData;
	}

	public static int ScoreToStarsAchieved(float score)
	{
		return Mathf.FloorToInt(score / StarScore);
	}

	public void DeleteGoalsAchieved()
	{
		// Clamps a played score to 0 (PlayedLevelScore) and keeps negative state scores: 23555
		// becomes 0, while -20 stays -20.
		this.score = Mathf.Min(this.score, 0f);
		this.starsAchieved = 0;
	}

	public void Deserialize(JSONObject jsonObject)
	{
		// levelVersion is read either as a number or as the numeric string that SerializeDiff
		// writes. An unparsable string leaves it at 0.
		JSONObject field = jsonObject.GetField("levelVersion");
		if (field.IsNumber)
		{
			this.levelVersion = (int)field.n;
		}
		else if (field.IsString)
		{
			int.TryParse(field.str, out this.levelVersion);
		}
		this.score = jsonObject.GetField("score").n;
		this.distance = jsonObject.GetField("distance").n;
		this.timeInSeconds = jsonObject.GetField("timeInSeconds").n;
		this.replay = jsonObject.GetField("replay").str;
		this.birdType = jsonObject.GetEnum("birdType", BirdType.Undefined);
		// When birdType is missing or Undefined, it is detected from the base64-decoded replay.
		if (this.birdType == BirdType.Undefined && !string.IsNullOrEmpty(this.replay))
		{
			byte[] cSReplay = Convert.FromBase64String(this.replay);
			this.birdType = ReplayManager.DetectReplayBirdType(cSReplay);
		}
		JSONObject field2 = jsonObject.GetField("goalsAchieved");
		if (field2.list != null && field2.list.Count > 0)
		{
			this.starsAchieved = (int)field2.list[0].n;
		}
	}

	public JSONObject Serialize()
	{
		return this.SerializeDiff(null);
	}

	public JSONObject SerializeDiff(OwnFlightData reference)
	{
		JSONObject jSONObject = new JSONObject();
		// Score is compared with Mathf.Approximately to ignore float noise; an unchanged record
		// yields an empty object.
		if (reference == null || !Mathf.Approximately(reference.score, this.score) || this.starsAchieved != reference.starsAchieved)
		{
			jSONObject.AddField("levelVersion", this.levelVersion.ToString(CultureInfo.InvariantCulture));
			jSONObject.AddField("score", this.score);
			jSONObject.AddField("distance", this.distance);
			jSONObject.AddField("timeInSeconds", this.timeInSeconds);
			jSONObject.AddField("replay", this.replay);
			jSONObject.AddField("birdType", this.birdType.ToString());
			JSONObject jSONObject2 = new JSONObject(JSONObject.Type.ARRAY);
			jSONObject2.Add(this.starsAchieved);
			jSONObject.AddField("goalsAchieved", jSONObject2);
		}
		return jSONObject;
	}
}
