/*
 * Represents one account identity on an external platform as an immutable set of platform, id,
 * name and optional fullName. Instances come from the per-platform factory methods, from JSON via
 * FromJson or ParsePlatformIds, or from the shared NotConnected value. Serialize and
 * SerializePlateformIds write the same JSON field names that FromJson reads, so the two sides
 * round-trip. Equality looks only at platform and id, so one account with different display names
 * still compares equal.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

public class PlatformId : System.IEquatable<PlatformId>
{
	public const string PlatformGameCenter = "GameCenter";
	public const string PlatformPlayGameServices = "GooglePlay";
	public const string PlatformFacebook = "Facebook";
	public const string PlatformNotConnected = "Connected";

	public readonly string platform;
	public readonly string id;
	public readonly string name;
	[CanBeNull]
	public readonly string fullName;

	/// <summary>
	/// Shared value for the not-connected case, so callers can compare against one instance instead
	/// of checking for null.
	/// </summary>
	public static readonly PlatformId NotConnected = new PlatformId(PlatformNotConnected, "<notconnected>", "<notconnected>", null);

	/// <summary>
	/// The constructor is private, so instances can only be created by the factories, FromJson or
	/// NotConnected.
	/// </summary>
	PlatformId(string platform, string id, string name, string fullName = null)
	{
		this.platform = platform;
		this.id = id;
		this.name = name;
		this.fullName = fullName;
	}

	public bool IsFacebook
	{
		get { return platform == PlatformFacebook; }
	}

	public bool IsPlayGameServices
	{
		get { return platform == PlatformPlayGameServices; }
	}

	public static PlatformId GameCenter(string id, string name)
	{
		return new PlatformId(PlatformGameCenter, id, name);
	}

	public static PlatformId PlayGameServices(string id, string name)
	{
		return new PlatformId(PlatformPlayGameServices, id, name);
	}

	public static PlatformId Facebook(string id, string name)
	{
		return new PlatformId(PlatformFacebook, id, name);
	}

	public static PlatformId FromJson(JSONObject jsonObject)
	{
		var platform = jsonObject.GetField("platform").str;
		var id = jsonObject.GetField("id").str;
		// Platform and id are required, and a missing or empty value throws. Name falls back to an
		// empty string and fullName to null.
		if (string.IsNullOrEmpty(platform) || string.IsNullOrEmpty(id))
		{
			throw new MessageParsingException();
		}

		var name = jsonObject.HasField("name") ? jsonObject.GetField("name").str : string.Empty;
		var fullName = jsonObject.HasField("fullName") ? jsonObject.GetField("fullName").str : null;
		return new PlatformId(platform, id, name, fullName);
	}

	public static IList<PlatformId> ParsePlatformIds(JSONObject jsonObject)
	{
		// If any element fails FromJson, the exception propagates and no partial list is returned.
		if (!jsonObject.IsArray)
		{
			throw new MessageParsingException();
		}

		var platformIds = new List<PlatformId>();
		foreach (var platformId in jsonObject.list)
		{
			platformIds.Add(FromJson(platformId));
		}
		return platformIds;
	}

	public JSONObject Serialize()
	{
		var jsonObject = new JSONObject(JSONObject.Type.OBJECT);
		jsonObject.AddField("platform", platform);
		jsonObject.AddField("id", id);
		jsonObject.AddField("name", name);
		// The field is left out when null, so FromJson's HasField check reads it back as null.
		if (fullName != null)
		{
			jsonObject.AddField("fullName", fullName);
		}
		return jsonObject;
	}

	public static JSONObject SerializePlateformIds(IList<PlatformId> platformIds)
	{
		var jsonObject = new JSONObject(JSONObject.Type.ARRAY);
		foreach (var platformId in platformIds)
		{
			jsonObject.Add(platformId.Serialize());
		}
		return jsonObject;
	}

	public bool Equals(PlatformId other)
	{
		if (ReferenceEquals(null, other))
		{
			return false;
		}
		if (ReferenceEquals(this, other))
		{
			return true;
		}
		// Name and fullName are deliberately ignored in the comparison.
		return string.Equals(platform, other.platform) && string.Equals(id, other.id);
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
		{
			return false;
		}
		if (ReferenceEquals(this, obj))
		{
			return true;
		}
		return obj.GetType() == GetType() && Equals((PlatformId) obj);
	}

	public override int GetHashCode()
	{
		// Hashing only the id stays consistent with Equals, because equal instances share an id.
		// The same id on two platforms collides but does not compare equal.
		return id.GetHashCode();
	}

	public override string ToString()
	{
		return platform + "(" + id + "," + name + ")";
	}
}
