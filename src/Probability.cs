/*
 * A Unity property attribute that stores a distance-per-unit value and a probability range, which
 * defaults to 0 through 1.
 */
using UnityEngine;

[System.Serializable]
public class Probability : PropertyAttribute
{
    public readonly float distancePerUnit;

    public readonly float minProbability;

    public readonly float maxProbability;

    public Probability(float distancePerUnit, float minProbability = 0.0f, float maxProbability = 1.0f)
    {
        this.distancePerUnit = distancePerUnit;
        this.maxProbability = maxProbability;
        this.minProbability = minProbability;
    }
}
