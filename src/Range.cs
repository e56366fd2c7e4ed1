/*
 * Serializable pair of floats with helpers that read it as an interval or as a base plus
 * deviation.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Range
{
    public float minimum;
    public float maximum;

    public Range()
	{
	}

    public Range(float minimum, float maximum)
	{
        this.minimum = minimum;
        this.maximum = maximum;
    }

    public float mid
	{
		get
		{
			return 0.5f * (minimum + maximum);
		}
	}

	public override string ToString()
	{
		return "(" + minimum + ", " + maximum + ")";
	}

	internal float GetValueUsingDeviation(float alpha)
	{
		// Reads maximum as a deviation from minimum: Range(10, 2) with alpha 0.5 gives 11.
		return minimum + alpha * maximum;
	}

	internal float Lerp(float alpha)
	{
		// Unclamped: Range(10, 20) gives 12.5 at 0.25 and 25 at 1.5.
		return minimum + alpha * (maximum - minimum);
	}
}
