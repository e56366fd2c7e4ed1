/*
 * Turns a per-unit placement probability into the chance of at least one hit over the distance
 * covered since the last allowed check. Checks are evaluated at most once per checkInterval units.
 * Reset must set the starting x before the first check.
 */
using UnityEngine;

namespace Generation
{
    public class ProbabilityTracker
    {
        const float checkInterval = 0.25f;

        float probabilityPerUnit;
        float distancePerUnit;

        float lastCheckAllowed;
        float lastCheck;

        public ProbabilityTracker() { }

        public void Reset(float x)
        {
            lastCheckAllowed = x;
            lastCheck = x;
        }

        public void SetProbabilityPerUnit(float probability, float distancePerUnit = 1)
        {
            probabilityPerUnit = probability;
            this.distancePerUnit = distancePerUnit;
        }

        internal float UpdateProbabilityAllowed(float x)
        {
            lastCheck = x;
            float delta = x - lastCheckAllowed;
            if (delta < checkInterval)
            {
                return 0;
            }

            lastCheckAllowed = x;
            // The chance of no hit over delta units is (1-p)^(delta/distancePerUnit). With p=0.1,
            // distancePerUnit=1 and delta=0.5 that is 0.9^0.5 ≈ 0.949, so about 0.051 is returned.
            var missedProbability = Mathf.Pow((1 - probabilityPerUnit), (delta / distancePerUnit));
            return 1 - missedProbability;
        }

        internal void UpdateProbabilityDisallowed(float x)
        {
            float delta = x - lastCheck;
            // Moves the allowed anchor forward by the distance covered while placement was
            // disallowed, so that stretch never adds to the next probability.
            lastCheckAllowed += delta;
            lastCheck = x;
        }
    }
}
