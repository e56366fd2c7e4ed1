/*
 * Converts total experience into a player level and into progress within that level, using
 * thresholds that grow quadratically. LevelToMinimumExperience defines the thresholds, and the
 * other methods derive from it.
 */
using JetBrains.Annotations;
using UnityEngine;

public class ProgressionParameters : ScriptableObject
{
	public const int LevelMax = 998;

	[Header("Experience Progression")]
	public int firstLevelXp = 1000;
	public int xpIncreasePerLevel = 1000;
	public int xpPerMeter = 2;

	[Header("Level Up Rewards")]
	public int keysGivenForLevelUp = 1;

	public int ExperienceToLevel(int experience)
	{
		// Scans upward and returns the last level whose minimum is not above the experience.
		// Anything past the threshold of LevelMax returns LevelMax.
		for (var level = 1; level <= LevelMax; ++level)
		{
			if (LevelToMinimumExperience(level) > experience)
			{
				return level - 1;
			}
		}
		return LevelMax;
	}

	public int GetTotalExperienceForLevel(int experience)
	{
		var level = ExperienceToLevel(experience);
		// The width of the current level. With the defaults, 2500 experience gives 3000 - 1000 =
		// 2000.
		return LevelToMinimumExperience(level + 1) - LevelToMinimumExperience(level);
	}

	public int GetExperienceGainedOnLevel(int experience)
	{
		var level = ExperienceToLevel(experience);
		// With the defaults, 2500 experience gives 2500 - 1000 = 1500.
		return experience - LevelToMinimumExperience(level);
	}

	public int LevelToMinimumExperience(int level)
	{
		// Level 1 needs 0 experience. With the defaults, level 2 needs 1000, level 3 needs 3000
		// and level 4 needs 6000.
		return firstLevelXp * (level - 1) + ((level - 1) * (level - 2) * xpIncreasePerLevel) / 2;
	}

	public float GetFractionalExperienceGainedOnLevel(int experience)
	{
		var level = ExperienceToLevel(experience);
		var leveledExp = LevelToMinimumExperience(level);
		var nextLevelExp = LevelToMinimumExperience(level + 1);
		return MathUtils.MapClampedTo01(experience, leveledExp, nextLevelExp);
	}
}
