/*
 * Pairs a language with a number; TextHandler uses these as per-language label spacing, rounding
 * the value to an int.
 */
using System;



[Serializable]

public class ValueOverride

{

	public LanguageType language;

	public float value;

}
