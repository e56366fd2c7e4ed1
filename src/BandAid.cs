using System;

// An item placed by hand in a level (LevelParameters.customizationData), at x and height above the ground.
[Serializable]
public class BandAid
{
	public BandAidType type;
	public float x;
	public float height;
	public BandAidData data = new BandAidData();

	public static bool IsHazardType(BandAidType type)
	{
		switch (type)
		{
			case BandAidType.Bombs:
			case BandAidType.Bush:
			case BandAidType.Rock:
			case BandAidType.Poison:
			case BandAidType.BlackHole:
			case BandAidType.IceCubes:
			case BandAidType.Pillar:
				return true;
			default:
				return false;
		}
	}

	// Items the goal trackers can see being hit: hazards and balloons.
	public static bool IsAvoidable(BandAidType type)
	{
		return IsHazardType(type) || type == BandAidType.Balloon;
	}

	// Items the goal trackers can count as taken: the tracked collectibles, and hazards destroyed by the player.
	public static bool IsCollectible(BandAidType type)
	{
		switch (type)
		{
			case BandAidType.Energy:
			case BandAidType.Boost:
			case BandAidType.Balloon:
			case BandAidType.Shield:
			case BandAidType.SlowMotion:
			case BandAidType.Teleport:
			case BandAidType.Coin:
			case BandAidType.Key:
			case BandAidType.SuperMagnet:
				return true;
			default:
				return IsHazardType(type);
		}
	}
}
