using UnityEngine;

// Inspector hint for a Ranged field (its limits and slider steps).
public class MinMaxAttribute : PropertyAttribute
{
	public MinMaxAttribute(float min, float max, float minimumLow, float minimumHigh, float maximumLow, float maximumHigh)
	{
	}
}
