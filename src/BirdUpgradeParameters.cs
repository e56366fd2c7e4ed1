/*
 * Bird.Initialize passes each upgrade fraction, the bought level over the maximum level clamped to
 * 0–1, and the matching Range's Lerp turns it into the flight value.
 */
using UnityEngine;

// A bird's flight values from no upgrade (0) to the full upgrade (1) of each upgradeable parameter.
public class BirdUpgradeParameters : ScriptableObject
{
	public Range rotation = new Range();
	public Range topSpeed = new Range();
	public Range drag = new Range();
	public Range energyDrainTime = new Range();
	public Range magnetism = new Range();

	public float GetValue(UpgradeParameter parameter, float upgradeLevel)
	{
		switch (parameter)
		{
			case UpgradeParameter.Rotation:
				return rotation.Lerp(upgradeLevel);
			case UpgradeParameter.TopSpeed:
				return topSpeed.Lerp(upgradeLevel);
			case UpgradeParameter.Drag:
				return drag.Lerp(upgradeLevel);
			case UpgradeParameter.EnergyDrainTime:
				return energyDrainTime.Lerp(upgradeLevel);
			// Any parameter not matched above, Magnetism among them, reads the magnetism range.
			default:
				return magnetism.Lerp(upgradeLevel);
		}
	}
}
