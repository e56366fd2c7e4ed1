/*
 * Unity property attribute holding a DeltableParam field's value limits and delta limits, stored
 * exactly as given without checks.
 */
using UnityEngine;

public class GeneratorParamDeltaLimits : PropertyAttribute
{
    public readonly float min;
    public readonly float max;
    public readonly float minDelta;
    public readonly float maxDelta;

    public GeneratorParamDeltaLimits(float min, float max, float minDelta, float maxDelta)
    {
        this.min = min;
        this.max = max;
        this.minDelta = minDelta;
        this.maxDelta = maxDelta;
    }
}
