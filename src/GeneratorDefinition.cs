/*
 * Computes one height offset at a horizontal position from a selectable waveform: sine, Perlin
 * noise, distorted sine, constant, or amplitude- or frequency-modulated sine. Wavelength and
 * amplitude come from GeneratorParamDelta values evaluated at the same x. The static helpers
 * report which waveform types read extraParam and extraAmount, with a label for each.
 */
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
		// When relativeToAreaStart is set, every waveform, wavelength and amplitude restarts at
		// the area start instead of at world zero.
		float x = (!relativeToAreaStart) ? worldX : (worldX - areaX);
		float wavelengthAtX = wavelength.GetValue(x, limitX);
		float amplitudeAtX = amplitude.GetValue(x, limitX);
		if ( amplitudeBoost )
		{
			amplitudeAtX *= 2f;
		}
		switch ( type )
		{
			case Type.Sine:
				{
					// One full cycle per wavelength, with phase as a fraction of a cycle; x=5,
					// wavelength 10, phase 0 gives angle π and height 0.
					float angle = (x / wavelengthAtX + phase) * Mathf.PI * 2f;
					return Mathf.Sin(angle) * amplitudeAtX;
				}
			case Type.PerlinNoise:
				// Phase is used as the noise's second coordinate. Subtracting 0.5 centres the
				// noise near zero before scaling.
				return (Mathf.PerlinNoise(x / wavelengthAtX, phase) - 0.5f) * amplitudeAtX * 5f;
			case Type.SineDistorted:
			case Type.SineDistorted2:
				{
					float cyclePosition = x / wavelengthAtX + phase;
					cyclePosition -= Mathf.Floor(cyclePosition);
					// Folds the cycle into [-1,1) so the warp below is symmetric around mid-cycle.
					cyclePosition = cyclePosition * 2f - 1f;
					float distanceFromMiddle = Mathf.Abs(cyclePosition);
					// A negative exponent near zero would make Pow explode, so the warp is skipped
					// there.
					if ( extraParam < 0f && distanceFromMiddle < 0.00101f )
					{
						//That's 0.001f in the original implementation, but since we used 
						//a float to store information we need this to make it consistent
						//from now on; changing it a bit.
					}
					else
					{
						// With extraParam 1, position 0.5 becomes 0.25, then 0.625 after
						// remapping; extraParam 0 leaves a plain sine.
						cyclePosition *= Mathf.Pow(distanceFromMiddle, extraParam);
					}
					cyclePosition = (cyclePosition + 1f) * 0.5f;
					cyclePosition *= Mathf.PI * 2f;
					return Mathf.Sin(cyclePosition) * amplitudeAtX;
				}
			case Type.Constant:
				return amplitudeAtX;
			case Type.SineAM:
				{
					float carrierAngle = (x / wavelengthAtX + phase) * Mathf.PI * 2f;
					float modulatorAngle = (x / wavelengthAtX + phase) * extraParam * 2f * Mathf.PI * 2f;
					// extraAmount 0 gives a constant envelope of 1, and 1 gives a full sine
					// envelope.
					float envelope = Mathf.Sin(modulatorAngle) * extraAmount + (1f - extraAmount);
					return Mathf.Sin(carrierAngle) * envelope * amplitudeAtX;
				}
			case Type.SineFM:
				{
					float carrierAngle = (x / wavelengthAtX + phase) * Mathf.PI * 2f;
					float modulatorAngle = (x / wavelengthAtX + phase) * extraParam * Mathf.PI * 2f;
					float modulator = Mathf.Sin(modulatorAngle);
					// The zero check avoids dividing by zero when the modulation ratio is 0.
					return Mathf.Sin(carrierAngle + (extraParam != 0f ? modulator * extraAmount / extraParam * 8f : 0f)) * amplitudeAtX;
				}
			default:
				return 0f;
		}
	}

	/// <summary>
	/// SineDistorted2 is evaluated exactly like SineDistorted above. Types not listed get a null
	/// label.
	/// </summary>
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
