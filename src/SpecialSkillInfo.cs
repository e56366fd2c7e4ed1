/*
 * Serializable data pairing a skill effect type with a symbol name and a color.
 */
using System;
using UnityEngine;

[Serializable]
public class SpecialSkillInfo
{
	public EffectType specialSkill;
	public string skillSymbolName;
	public Color color;
}
