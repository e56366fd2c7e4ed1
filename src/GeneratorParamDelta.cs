/*
 * Editor-serialized number that can optionally grow linearly with x, up to a cap.
 */
using UnityEngine;

[System.Serializable]
public class GeneratorParamDelta
{
    public float value;
    public float delta;
    public bool deltaEnabled;

    public GeneratorParamDelta()
    {
        
    }

    public GeneratorParamDelta(float value, float delta, bool deltaEnabled)
    {
        this.value = value;
        this.delta = delta;
        this.deltaEnabled = deltaEnabled;
    }

    internal float GetValue(float x, float limitX)
    {
        if (deltaEnabled)
        {
            // delta applies per 100 units of x, with x capped at limitX. For example, value 2,
            // delta 5 and x 300 below the cap give 2 + 300*0.01*5 = 17.
            return value + Mathf.Min(x, limitX) * 0.01f * delta;
        }
        else
        {
            return value;
        }
    }
}
