/*
 * Holds one recorded flight on a level and converts it from a server JSON object or a binary
 * stream, and back to binary. Stars are never read from either source; both parsing constructors
 * derive them from the score.
 */
using System;
using System.IO;

public class RecordedFlight
{
	private const string KeyRef = "ref";

	private const string KeyLevelVersion = "levelVersion";

	private const string KeyScore = "score";

	private const string KeyDistance = "distance";

	private const string KeyTime = "timeInSeconds";

	private const string KeyReplay = "replay";

	private const string KeyBirdType = "birdType";

	public readonly PlayerRef playerRef;

	public readonly int levelVersion;

	public readonly float score;

	public readonly float distance;

	public readonly float time;

	public readonly int stars;

	public readonly byte[] replay;

	public readonly BirdType birdType;

	public RecordedFlight(PlayerRef playerRef, int levelVersion, float score, float distance, float time, int stars, byte[] replay, BirdType birdType)
	{
		this.playerRef = playerRef;
		this.levelVersion = levelVersion;
		this.score = score;
		this.distance = distance;
		this.time = time;
		this.stars = stars;
		this.replay = replay;
		this.birdType = birdType;
	}

	public RecordedFlight(JSONObject jsonObject)
	{
		SerializationUtils.EnsureFieldsExist(jsonObject, new string[4] { "ref", "score", "distance", "timeInSeconds" });
		playerRef = new PlayerRef(jsonObject.GetField("ref"));
		JSONObject field = jsonObject.GetField("levelVersion");
		// The level version may arrive as a number or a string; a string that fails to parse
		// leaves it at 0.
		if (field.IsNumber)
		{
			levelVersion = (int)field.n;
		}
		else if (field.IsString)
		{
			int.TryParse(field.str, out levelVersion);
		}
		score = jsonObject.GetField("score").n;
		stars = OwnFlightData.ScoreToStarsAchieved(score);
		distance = jsonObject.GetField("distance").n;
		time = jsonObject.GetField("timeInSeconds").n;
		string str = jsonObject.GetField("replay").str;
		// An empty replay string leaves replay null instead of being decoded.
		if (!string.IsNullOrEmpty(str))
		{
			replay = Convert.FromBase64String(str);
		}
		birdType = jsonObject.GetEnum("birdType", BirdType.Undefined);
	}

	public RecordedFlight(BinaryReader reader, ushort format)
	{
		playerRef = new PlayerRef(reader, format);
		levelVersion = reader.ReadInt32();
		score = reader.ReadSingle();
		distance = reader.ReadSingle();
		time = reader.ReadSingle();
		birdType = (BirdType)reader.ReadInt16();
		// The replay is stored length-prefixed, so a count of 0 reads back as an empty array.
		int count = reader.ReadInt32();
		replay = reader.ReadBytes(count);
		stars = OwnFlightData.ScoreToStarsAchieved(score);
	}

	/// <summary>
	/// Writes fields in the exact order the binary constructor reads them: player ref, version,
	/// score, distance, time, bird type as a 16-bit value, then the replay length and bytes; stars
	/// are not written.
	/// </summary>
	public void SerializeTo(BinaryWriter writer)
	{
		playerRef.SerializeTo(writer);
		writer.Write(levelVersion);
		writer.Write(score);
		writer.Write(distance);
		writer.Write(time);
		writer.Write((short)birdType);
		if (replay != null)
		{
			writer.Write(replay.Length);
			writer.Write(replay);
		}
		else
		{
			writer.Write(0);
		}
	}
}
