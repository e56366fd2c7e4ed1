using System;
using UnityEngine;

[Serializable]
public class GeneratorDefinition
{
	public bool
		enabled;
	
	public enum Type
	{
		Sine,
		PerlinNoise,
		SineDistorted,
		Constant,
		SineAM,
		SineFM,
		SineDistorted2
	}

	public Type
		type;

	public bool
		relativeToAreaStart;

	public bool
		amplitudeBoost;

	[Range(-1.0f, 1.0f)]
	public float
		phase;

	[
		Range(-1.0f, 5.0f)
	]
	public float
		extraParam;

	[Range(0.0f, 1.0f)]
	public float
		extraAmount;//used to set the sine modulator amount in sineSin, 0 for normal sine, 1 for full sin amount

	[GeneratorParamDeltaLimits(1f, 300f, -10f, 10f)]
	public GeneratorParamDelta
		wavelength = new GeneratorParamDelta(10f, 0f, false);

	[GeneratorParamDeltaLimits(-20f, 20f, -2f, 2f)]
	public GeneratorParamDelta
		amplitude = new GeneratorParamDelta(5f, 0f, false);

	internal float GetHeightAtX(float worldX, float areaX, float limitX)
	{
		float x = (!relativeToAreaStart) ? worldX : (worldX - areaX);
		float value = wavelength.GetValue(x, limitX);
		float value2 = amplitude.GetValue(x, limitX);
		if ( amplitudeBoost )
		{
			value2 *= 2f;
		}
		switch ( type )
		{
			case Type.Sine:
				{
					float f = (x / value + phase) * 3.14159274f * 2f;
					return Mathf.Sin(f) * value2;
				}
			case Type.PerlinNoise:
				return (Mathf.PerlinNoise(x / value, phase) - 0.5f) * value2 * 5f;
			case Type.SineDistorted:
				{
					float num3 = x / value + phase;
					num3 -= Mathf.Floor(num3);
					num3 = num3 * 2f - 1f;
					float num4 = Mathf.Abs(num3);
					if ( extraParam < 0f && num4 < 0.00101f )
					{
						//That's 0.001f in the original implementation, but since we used 
						//a float to store information we need this to make it consistent
						//from now on; changing it a bit.
					}
					else
					{
						num3 *= Mathf.Pow(num4, extraParam);
					}
					num3 = (num3 + 1f) * 0.5f;
					num3 *= 6.28318548f;
					return Mathf.Sin(num3) * value2;
				}
			case Type.Constant:
				return value2;
			case Type.SineAM:
				{
					float num6 = (x / value + phase) * 3.14159274f * 2f;
					float num7 = (x / value + phase) * extraParam * 2f * 3.14159274f * 2f;
					float num8 = Mathf.Sin(num7) * extraAmount + (1f - extraAmount);
					return Mathf.Sin(num6) * num8 * value2;
				}
			case Type.SineFM:
				{
					float num9 = (x / value + phase) * 3.14159274f * 2f;
					float num10 = (x / value + phase) * extraParam * 3.14159274f * 2f;
					float num11 = Mathf.Sin(num10);
					return Mathf.Sin(num9 + (extraParam != 0f ? num11 * extraAmount / extraParam * 8f : 0f)) * value2;
				}
			default:
				return 0f;
		}
	}

	public static bool TypeUsesExtraParam(Type type, out string label)
	{
		if ( type == Type.SineAM || type == Type.SineFM )
		{
			label = "Modulation";
			return true;
		}
		if ( type == Type.SineDistorted || type == Type.SineDistorted2 )
		{
			label = "Distortion";
			return true;
		}
		label = null;
		return false;
	}

	public static bool TypeUsesExtraAmount(Type type, out string label)
	{
		if ( type == Type.SineAM || type == Type.SineFM )
		{
			label = "Amount";
			return true;
		}
		label = null;
		return false;
	}
}
