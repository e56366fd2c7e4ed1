/*
 * Identifies a level by name, version, type and world, all fixed at construction. Equality and
 * hashing look only at name and version, so two instances built separately for the same level
 * compare equal and hash alike, whatever their type or world. Disabled() gives an identifier of
 * type Disabled with an empty name and version 0.
 */
using Generation;

public class LevelIdentifier
{
	public readonly string levelName;
	public readonly int version;
	public readonly LevelType levelType;
	public readonly World world;

	public LevelIdentifier(string levelName, int version, LevelType levelType, World world)
	{
		this.levelName = levelName;
		this.version = version;
		this.levelType = levelType;
		this.world = world;
	}

	public static LevelIdentifier Disabled()
	{
		return new LevelIdentifier(string.Empty, 0, LevelType.Disabled, default(World));
	}

	public bool IsChallengeLevel
	{
		// Only stunt and racing levels count as challenges.
		get { return levelType == LevelType.Stunt || levelType == LevelType.Racing; }
	}

	// A level is its name and version: LevelParameters.Identifier builds a new instance on each call.
	public static bool operator ==(LevelIdentifier a, LevelIdentifier b)
	{
		if (ReferenceEquals(a, b))
			return true;
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
			return false;
		return a.version == b.version && a.levelName == b.levelName;
	}

	public static bool operator !=(LevelIdentifier a, LevelIdentifier b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return this == obj as LevelIdentifier;
	}

	public override int GetHashCode()
	{
		// Built from the same two fields as ==, so equal identifiers always share a hash; a null
		// name counts as 0.
		return (levelName == null ? 0 : levelName.GetHashCode()) * 31 + version;
	}

	public override string ToString()
	{
		return levelName;
	}
}
