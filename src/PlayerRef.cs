/*
 * Refers to a player by server player id, display name and platform ids. A PlayerRef is built
 * locally for the current player, parsed from JSON or read from a binary stream, and SerializeTo
 * writes that same binary layout. The layout is the playerId string, the raw name string, then
 * records of a one-byte platform tag plus an id string, closed by a zero tag. Only Facebook and
 * Game Center ids take part. The public name is converted for Arabic, while rawName keeps the
 * original for writing.
 */
using System.Collections.Generic;
using System.IO;

public class PlayerRef
{
	/// <summary>
	/// These tag values are shared by the binary reader and SerializeTo. They are typed as byte so
	/// that writer.Write picks the one-byte overload, which matches ReadByte.
	/// </summary>
	const byte EndMarker = 0;
	const byte PlatformFacebook = 1;
	const byte PlatformGameCenter = 2;

	const string KeyPlayerId = "playerId";
	const string KeyName = "name";
	const string KeyFacebookId = "facebookId";
	const string KeyGameCenterId = "gameCenterId";

	const string SelfId = "self";

	public readonly string playerId;
	public readonly string name;
	/// <summary>
	/// Holds the unconverted name, so serialization never writes the Arabic-adjusted form.
	/// </summary>
	readonly string rawName;
	public readonly IList<PlatformId> ids;

	public PlayerRef(string name, IList<PlatformId> ids)
	{
		// A locally built reference is marked with SelfId, which makes IsSelfReference true.
		playerId = SelfId;
		rawName = name;
		this.ids = ids;
		this.name = (Language.Current == LanguageType.Arabic) ? Language.FixArabicText("", rawName) : rawName;
	}

	public PlayerRef(JSONObject jsonObject)
	{
		SerializationUtils.EnsureFieldsExist(jsonObject, KeyPlayerId, KeyName);
		playerId = jsonObject.GetField(KeyPlayerId).str;
		rawName = jsonObject.GetField(KeyName).str;

		ids = new List<PlatformId>();

		var facebookId = jsonObject.GetField(KeyFacebookId).str;
		// A null id string means the player has no id on that platform, and nothing is added for
		// it.
		if (facebookId != null)
		{
			ids.Add(PlatformId.Facebook(facebookId, rawName));
		}
		var gameCenterId = jsonObject.GetField(KeyGameCenterId).str;
		if (gameCenterId != null)
		{
			ids.Add(PlatformId.GameCenter(gameCenterId, rawName));
		}

		name = (Language.Current == LanguageType.Arabic) ? Language.FixArabicText("", rawName) : rawName;
	}

	public PlayerRef(BinaryReader reader, ushort format)
	{
		playerId = reader.ReadString();
		rawName = reader.ReadString();
		ids = new List<PlatformId>();
		// Records are read until the zero end marker. The display name is only assigned when that
		// marker is reached.
		while (true)
		{
			var type = reader.ReadByte();
			switch (type)
			{
			case PlatformFacebook:
				ids.Add(PlatformId.Facebook(reader.ReadString(), rawName));
				break;
			case PlatformGameCenter:
				ids.Add(PlatformId.GameCenter(reader.ReadString(), rawName));
				break;
			case EndMarker:
				name = (Language.Current == LanguageType.Arabic) ? Language.FixArabicText("", rawName) : rawName;
				return;
			}
		}
	}

	public bool IsSelfReference { get { return playerId == SelfId; } }

	public void SerializeTo(BinaryWriter writer)
	{
		writer.Write(playerId);
		writer.Write(rawName);
		// Ids from platforms other than Facebook and Game Center are not written. A Play Game
		// Services id therefore does not survive a binary round trip.
		foreach (var id in ids)
		{
			switch (id.platform)
			{
			case PlatformId.PlatformFacebook:
				writer.Write(PlatformFacebook);
				writer.Write(id.id);
				break;
			case PlatformId.PlatformGameCenter:
				writer.Write(PlatformGameCenter);
				writer.Write(id.id);
				break;
			}
		}
		writer.Write(EndMarker);
	}
}
