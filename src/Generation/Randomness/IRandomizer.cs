/*
 * Random source for generation that draws floats from a range or bounds, integers from a range
 * with an includeLast flag, and weighted items or indices from IWeighted lists, and tests an
 * IProbability.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.Support.Weight;

namespace Generation.Randomness
{
	public interface IRandomizer
	{
		float Float (Range range);
		float Float (float minimum, float maximum);
		float Float ();
		int Int(int minimum, int maximum, bool includeLast = false);
		int Int(Range range, bool includeLast = false);
		T Weighted<T>(List<T> weightedList) where T : IWeighted;
		int WeightedIndex<T>(List<T> weightedList) where T : IWeighted;
		bool Test(IProbability probability);
	}
}
