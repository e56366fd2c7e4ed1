/*
 * Measures how far a bird is upgraded: the bought levels as a share of all upgradeable levels of
 * its attributes in the economy configuration. Speciality counts only when asked, and a bird with
 * no configuration or no levels at all gives 0.
 */
using System;
using UnityEngine;

public static class BirdSelectionExperience
{
	// How far the bird is upgraded, from 0 to 1 (every attribute at its maximum level).
	public static float GetBirdExperience(BirdType birdType, bool includeSpeciality)
	{
		EconomyParameters.BirdEconomyParameters economy = ConfigurationManager.EconomyParameters.GetBirdEconomyParams(birdType);
		if (economy == null)
		{
			return 0f;
		}
		int levels = 0;
		int maximumLevels = 0;
		foreach (BirdAttribute attribute in Enum.GetValues(typeof(BirdAttribute)))
		{
			EconomyParameters.IUpgradeableAttribute upgradeable = economy.GetAttributeParams(attribute);
			if (upgradeable == null || attribute == BirdAttribute.Speciality && !includeSpeciality)
			{
				continue;
			}
			// A level above the configured maximum counts only up to it, so the result stays at
			// most 1; level 3 with maximum 2 counts 2.
			levels += Mathf.Min(SingletonManager.Progress.GetUpgradeLevel(birdType, attribute), upgradeable.GetMaxLevel());
			maximumLevels += upgradeable.GetMaxLevel();
		}
		return maximumLevels > 0 ? (float)levels / maximumLevels : 0f;
	}
}
