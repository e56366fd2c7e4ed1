using UnityEngine;

namespace Generation
{
    // Inspector hint for a probability per unit of distance: the field is a chance per distancePerUnit units.
    public class Probability : PropertyAttribute
    {
        public readonly float distancePerUnit;
        public readonly float minProbability;
        public readonly float maxProbability;

        public Probability(float distancePerUnit, float minProbability = 0, float maxProbability = 1)
        {
            this.distancePerUnit = distancePerUnit;
            this.minProbability = minProbability;
            this.maxProbability = maxProbability;
        }
    }
}
