/*
 * Pairs a bird with its special skill in serializable configuration data.
 */
using System;

[Serializable]
public class BirdSpecialSkill
{
	public BirdType bird;
	public EffectType specialSkill;
}
