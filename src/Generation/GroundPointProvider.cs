/*
 * Samples one segment's ground at half-unit steps from the area's start x. Heights come from a
 * custom spline when the level sets one, else from the area's base height plus ascension plus
 * every enabled generator; blended areas evaluate both the current and upcoming areas and
 * cosine-fade between them along the segment.
 */
using UnityEngine;

namespace Generation
{
	public class GroundPointProvider : AbstractProvider<GroundPointData>
	{
		readonly int
			pointCount;

		public GroundPointProvider(CommonParameters commonParameters)
			: base(commonParameters)
		{
			// Gives 65 points; at 0.5 spacing that spans 32 units, both ends included.
			pointCount = (int) System.Math.Ceiling(64.0) + 1;
		}

		protected override GroundPointData Generate(int segmentIndex)
		{
			AreaData areaData = areaProvider.DataFor(segmentIndex);
			Vector2[] points = new Vector2[pointCount];
			float x = areaData.startPoint.x;
			if ( areaData.blended )
			{
				for ( int i = 0; i < pointCount; i++ )
				{
					float alpha = Alpha(i, pointCount);
					points[i] = new Vector2(x, Blend(CalculateY(x, areaData.current), CalculateY(x, areaData.upcoming), alpha));
					x += 0.5f;
				}
			}
			else
			{
				for ( int i = 0; i < pointCount; i++ )
				{
					points[i] = new Vector2(x, CalculateY(x, areaData.current));
					x += 0.5f;
				}
			}
			return new GroundPointData(points);
		}

		private static float Alpha(int i, int vertexCount)
		{
			float result = (float) i / (float) (vertexCount - 1);
			return result;
		}

		private float Blend(float y1, float y2, float ratio)
		{
			// Cosine easing: ratios 0, 0.5 and 1 map to 0, 0.5 and 1, with zero slope at both
			// ends.
			float resultRatio = (1.0f - Mathf.Cos(ratio * Mathf.PI)) * 0.5f;
			return Mathf.Lerp(y1, y2, resultRatio);
		}

		private float CalculateY(float x, Area area)
		{
			// A custom ground spline replaces the whole generated profile.
			if ( levelParameters.useCustomGround )
			{
				float height;
				MathUtils.EvaluateCatmullRomSplineAtX(levelParameters.customGround.points, x, out height);
				return height;
			}

			float totalHeight = area.segmentStart.y + area.AscensionAt(x);
			var generatorDefinitions = area.definition.generators;
			for ( int i = 0; i < generatorDefinitions.Count; i++ )
			{
				GeneratorDefinition generator = generatorDefinitions[i];
				if ( generator.enabled )
				{
					totalHeight += generator.GetHeightAtX(x, area.areaStartForGenerators.x, area.definition.maxDeltaAt);
				}
			}
			return totalHeight;
		}

		public override void DebugDraw(int index) {}

	}
}
