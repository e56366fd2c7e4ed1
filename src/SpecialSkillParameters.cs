/*
 * Finds a bird's skill in birdSkills, then returns the first specialSkills entry for that skill.
 */
using UnityEngine;

public class SpecialSkillParameters : ScriptableObject
{
	public SpecialSkillInfo[] specialSkills;
	public BirdSpecialSkill[] birdSkills;

	internal SpecialSkillInfo GetBirdSpecialSkillParams(BirdType birdType)
	{
		// A bird with no entry keeps None, so an entry for None is returned if present; otherwise
		// null.
		var birdSkill = EffectType.None;
		foreach (var skill in birdSkills)
		{
			if (skill.bird == birdType)
			{
				birdSkill = skill.specialSkill;
				break;
			}
		}

		foreach (var skillInfo in specialSkills)
			if (birdSkill == skillInfo.specialSkill)
				return skillInfo;
		return null;
	}
}
