using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // The points of one segment's moving hazards of a kind and how they move. The view instantiates them
    // (a few per frame), starts their movement and hands them to the multi-segment objects, since they may
    // move out of their segment.
    public abstract class AbstractMovableHazardData : IProviderData
    {
        public readonly List<ProviderPoint> points = new List<ProviderPoint>();
        public readonly MovableHazardParameters parameters;
        readonly Color debugColor;

        protected AbstractMovableHazardData(MovableHazardParameters parameters, Color debugColor)
        {
            this.parameters = parameters;
            this.debugColor = debugColor;
        }

        // Where a hazard is relative to its point at the given start of its movement (as MovableHazard moves it).
        public Vector2 PathOffset(float startingPoint)
        {
            if (parameters == null)
            {
                return Vector2.zero;
            }
            var minimumFrequency = parameters.GetMinimumValidFrequency();
            var start = minimumFrequency < 0.001f ? Vector2.zero
                : new Vector2(parameters.horizontalMovementFrequency, parameters.verticalMovementFrequency) / minimumFrequency * startingPoint;
            return new Vector2(Mathf.Cos((start.x + parameters.horizontalMovementOffset) * 2 * Mathf.PI) * parameters.horizontalMovementAmplitude,
                               Mathf.Sin((start.y + parameters.verticalMovementOffset) * 2 * Mathf.PI) * parameters.verticalMovementAmplitude);
        }

        public void DebugDraw()
        {
            DebugDraw(debugColor);
        }

        protected abstract void DebugDraw(Color color);

        public void FilterPoints(List<ProviderPoint> invalidPoints)
        {
            points.RemoveAll(invalidPoints.Contains);
        }

        public IEnumerator Instantiate(string profileName, SegmentView.CreateObjectDelegate createObject, int maxCountPerFrame,
                                       MultiSegmentObjects multiSegmentObjects)
        {
            for (var i = 0; i < points.Count; i++)
            {
                var point = points[i].position;
                SimpleProfiler.Profile(profileName, () =>
                {
                    var hazardObject = createObject();
                    hazardObject.transform.position = point;
                    var hazard = hazardObject.GetComponent<MovableHazard>();
                    if (hazard != null)
                    {
                        hazard.ConfigureMovable(point, parameters, 0);
                    }
                    multiSegmentObjects.AddDynamic(hazardObject);
                });
                if ((i + 1) % maxCountPerFrame == 0)
                {
                    yield return null;
                }
            }
        }
    }
}
