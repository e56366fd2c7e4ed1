/*
 * Keeps the bomb positions of one segment's air bomb hazard, drawn in red for debugging. Each
 * formation is a vertical column of bombs centred on a given point. Debug drawing marks every bomb
 * with a cross, shifted by the path offset.
 */
using UnityEngine;

namespace Generation
{
    public class AirbombData : AbstractMovableHazardData
    {
        public static Color color = Color.red;

        public readonly int numberOfBombsInFormation;
        readonly float formationSpacing;

        public AirbombData(AirbombParameters parameters) : base(parameters.movableParameters, color)
        {
            // A count below 1 is raised to 1, so every formation has at least one bomb.
            numberOfBombsInFormation = Mathf.Max(1, parameters.numberOfBombsInFormation);
            formationSpacing = parameters.formationSpacing;
        }

        public void AddFormation(Vector2 center, bool custom)
        {
            for (var i = 0; i < numberOfBombsInFormation; i++)
            {
                // Offsets are centred on the middle bomb. With 3 bombs and spacing 3, the factor
                // is -1, 0 and 1, giving bombs 3 below, at and 3 above the center. With 2 bombs
                // the factor is -0.5 and 0.5, giving ±1.5.
                points.Add(new ProviderPoint(center + Vector2.up * formationSpacing * (i - (numberOfBombsInFormation - 1) / 2f), custom));
            }
        }

        protected override void DebugDraw(Color color)
        {
            // With no parameters, the offset is taken at starting point 0.
            var offset = PathOffset(parameters == null ? 0 : parameters.startingPoint);
            foreach (var point in points)
            {
                DebugUtils.DrawCross(point.position + offset, color, 2);
            }
        }
    }
}
