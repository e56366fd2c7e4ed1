/// <summary>
/// LevelUnlockRequirements contains the requirement parameters to unlock a specific level.
/// Different game mode have different requirements.
/// The requirements (price, level xp, ...) should be specified via a static method (one per game mode).
/// </summary>
public class LevelUnlockRequirements
{
	public readonly int coinsPrice;
	public readonly int minimumXpLevel;
	public readonly float requiredDistanceInEndlessLevel;
	public readonly int requiredStarsInStuntLevels;
	public readonly int previousStuntLevelNumber;

	/// <summary>
	/// Every value is fixed at construction and exposed through readonly fields; the factories
	/// below fill the slots a mode does not use with zero.
	/// </summary>
	public LevelUnlockRequirements(int coinsPrice,
		int minimumXpLevel,
		float requiredDistanceInEndlessLevel,
		int requiredStarsInStuntLevels,
		int previousStuntLevelNumber) {
		this.coinsPrice = coinsPrice;
		this.minimumXpLevel = minimumXpLevel;
		this.requiredDistanceInEndlessLevel = requiredDistanceInEndlessLevel;
		this.requiredStarsInStuntLevels = requiredStarsInStuntLevels;
		this.previousStuntLevelNumber = previousStuntLevelNumber;
	}

	public static LevelUnlockRequirements
		EndlessLevelRequirements(LevelIdentifier levelIdentifier) {
		// Coin price and XP level come from the economy parameters of the level's world, so all
		// endless levels of one world share them; the distance, star and previous-level values
		// stay zero.
		EconomyParameters.LevelEconomyParameters worldEconomyParameters
			= ConfigurationManager.EconomyParameters
				.GetWorldEconomyParams(levelIdentifier.world);

		return new LevelUnlockRequirements (
			coinsPrice: worldEconomyParameters.priceEndlessLevel,
			minimumXpLevel: worldEconomyParameters.xpLevelToUnlockEndlessLevel,
			requiredDistanceInEndlessLevel: 0,
			requiredStarsInStuntLevels: 0,
			previousStuntLevelNumber: 0);
	}

	public static LevelUnlockRequirements RacingLevelRequirements()
	{
		// Every value is zero: no coins, XP level, distance, stars or previous level.
		return new LevelUnlockRequirements (0, 0, 0, 0, 0);
	}

	/// <summary>
	/// Distance is a float and is compared within 0.1, so 100.05 matches 100.0 but 100.2 does not;
	/// the other fields must match exactly, and a null argument gives false. This overload leaves
	/// Equals(object) and == at reference comparison.
	/// </summary>
	public bool Equals (LevelUnlockRequirements req2) 
	{ 
		return req2 != null &&
		coinsPrice == req2.coinsPrice &&
		minimumXpLevel == req2.minimumXpLevel &&
		System.Math.Abs(requiredDistanceInEndlessLevel - req2.requiredDistanceInEndlessLevel) < 0.1f &&
		requiredStarsInStuntLevels == req2.requiredStarsInStuntLevels &&
		previousStuntLevelNumber == req2.previousStuntLevelNumber;
	}
}
