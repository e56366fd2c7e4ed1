/*
 * Builds each segment's ceiling as a line lifted above the terrain. For every ground vertex it
 * takes the terrain peak height, or the ground height when islands are ignored, and moves it along
 * the area's surface normal by cave height plus generator noise. Near neighbours without a ceiling
 * it raises the line further. When the area blends into an upcoming area that also has a ceiling,
 * both areas' lines are computed and cosine-blended. Normals come from neighbouring vertices, and
 * a tall cap vertex closes each side that faces a ceiling-less area. The result also carries
 * per-bucket y bounds and serves the shape, bounds and vertex-lookup queries.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Generation
{
    public class CeilingProvider : AbstractProvider<CeilingData>, IShapeProvider
    {
        private GroundProvider groundProvider;
        private TerrainPeakProvider terrainPeakProvider;
        public CeilingProvider(CommonParameters commonParameters, GroundProvider groundProvider, TerrainPeakProvider terrainPeakProvider) : base(commonParameters)
        {
            this.groundProvider = groundProvider;
            this.terrainPeakProvider = terrainPeakProvider;
        }

        protected override CeilingData Generate(int segmentIndex)
        {
            GroundData current = groundProvider.DataFor(segmentIndex);
            TerrainPeakData peakData = terrainPeakProvider.DataFor(segmentIndex);
            AreaData areaData = areaProvider.DataFor(segmentIndex);
            Area area = areaData.current;
            CeilingParameters cp = area.CeilingParameters;
            if(!cp.enabled)
            {
                // A disabled ceiling gives CeilingData with null vertices, so IsActive is false,
                // GetShapeBounds returns empty Bounds and the optimised outline is null.
                return new CeilingData(null);
            }
            int pointCount = current.vertices.Count;
            int addedVertices = 0;
            int offset = 0;
            bool hasPreviousCeiling = true;
            bool hasNextCeiling = true;
            // A neighbour without ceiling needs one extra cap vertex on that side; a leading cap
            // shifts every regular vertex one slot right via offset.
            if (segmentIndex > 0 &&
                !areaProvider.DataFor(segmentIndex - 1).current.CeilingParameters.enabled)
            {
                hasPreviousCeiling = false;
                addedVertices++;
                offset = 1;
            }
            // A null upcoming area counts as having a ceiling, so no trailing cap is added.
            if (areaData.upcoming != null &&
               !areaData.upcoming.CeilingParameters.enabled)
            {
                hasNextCeiling = false;
                addedVertices++;
            }
            SurfaceVertex[] vertices = new SurfaceVertex[current.vertices.Count + addedVertices];
            float x = areaData.startPoint.x;
            // Blending only happens when the upcoming area also has an enabled ceiling; otherwise
            // the current area's parameters alone shape the line.
            if (areaData.blended && areaData.upcoming.CeilingParameters != null &&
                areaData.upcoming.CeilingParameters.enabled)
            {
                for (int i = 0; i < pointCount; i++)
                {
                    float blendAlpha = Alpha(i, pointCount);
                    Vector2 cAreaPoint = CalculateCeiling(x, i, areaData.current, current, peakData, hasPreviousCeiling, hasNextCeiling);
                    Vector2 cAreaBlendPoint = CalculateCeiling(x, i, areaData.upcoming, current, peakData, hasPreviousCeiling, hasNextCeiling);
                    Vector2 blended = Blend(cAreaPoint, cAreaBlendPoint, blendAlpha);
                    vertices[i + offset] = new SurfaceVertex(blended, Vector2.zero);
                    x += 0.5f;
                }
            }
            else
            {
                for (int i = 0; i < pointCount; i++)
                {
                    Vector2 cAreaPoint = CalculateCeiling(x, i, areaData.current, current, peakData, hasPreviousCeiling, hasNextCeiling);

                    vertices[i + offset] = new SurfaceVertex(cAreaPoint, Vector2.zero);
                    x += 0.5f;
                }
            }
            // Inner normals are the negated normal of the chord from the previous to the next
            // vertex; the two end vertices have no such pair and are filled in below.
            for (int i = offset + 1; i < offset + pointCount - 1; i++)
            {
                vertices[i].normal = -MathUtils.MakeNormalFromDirection(vertices[i - 1].point, vertices[i + 1].point);
            }
            // Reusing the previous segment's last normal keeps shading continuous across the seam;
            // this calls DataFor on the previous segment.
            if (segmentIndex > 0 && hasPreviousCeiling)
            {
                CeilingData data = DataFor(segmentIndex - 1);
                Vector2 previousNormal = data.vertices[data.vertices.Length - 1].normal;
                vertices[offset].normal = previousNormal;
            }
            else
            {
                vertices[offset].normal = vertices[offset + 1].normal;
            }
            vertices[offset + pointCount - 1].normal = vertices[offset + pointCount - 2].normal;
            // Leading cap: a vertex 200 units above the first real vertex with a leftward normal,
            // and the first real normal averaged with left to soften the corner.
            if (!hasPreviousCeiling)
            {
                vertices[0].point = vertices[1].point + new Vector2(0, 200);
                vertices[0].normal = new Vector2(-1, 0);
                vertices[1].normal = (vertices[1].normal + new Vector2(-1, 0)) / 2;
            }
            // Trailing cap mirrors the leading one: 200 units up with a rightward normal, averaged
            // into the last real vertex.
            if (!hasNextCeiling)
            {
                int last = vertices.Length - 1;
                vertices[last].point = vertices[last - 1].point + new Vector2(0, 200);
                vertices[last].normal = new Vector2(1, 0);
                vertices[last - 1].normal = (vertices[last - 1].normal + new Vector2(1, 0)) / 2;
            }
            CeilingData retVal = new CeilingData(vertices);

            // The x span covers every vertex including caps, and all of them are then added to the
            // MinMaxBucket, which is built with 2 as its first argument.
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            foreach (SurfaceVertex v in vertices)
            {
                minX = Mathf.Min(v.point.x, minX);
                maxX = Mathf.Max(v.point.x, maxX);
            }
            MinMaxBucket bucketBounds = new MinMaxBucket(2f, minX, maxX);
            foreach (SurfaceVertex v in vertices)
            {
                bucketBounds.AddEntry(v.point.x, v.point.y);
            }
            retVal.bucketBounds = bucketBounds;

            return retVal;
        }

        /// <summary>
        /// Linear position along the segment by vertex index: with 5 points, i = 2 gives 2/4 = 0.5.
        /// </summary>
        private float Alpha(int i, int pointCount)
        {
            float linearRatio = (float)i / (float)(pointCount - 1);
            return linearRatio;
        }

        /// <summary>
        /// Cosine ease of the ratio: 0 gives 0, 0.5 gives 0.5, 1 gives 1, with flat ends so the
        /// blend starts and finishes smoothly.
        /// </summary>
        private Vector2 Blend(Vector2 a, Vector2 b, float ratio)
        {
            float blendRatio = (1.0f - Mathf.Cos(ratio * Mathf.PI)) * 0.5f;
            return Vector2.Lerp(a, b, blendRatio);
        }

        /// <summary>
        /// The neighbour flags pick the drop profile over ratio, the point's 0..1 position across
        /// the area segment. With both neighbours missing it is V-shaped, e.g. ratio 0.25 gives
        /// 0.5, then dropCurve 2 gives 0.25, and caveHeightDrop 50 raises the point by 12.5.
        /// </summary>
        private Vector2 CalculateCeiling(float x, int i, Area area, GroundData groundData, TerrainPeakData peakData,
            bool hasCeilingBefore, bool hasCeilingAfter)
        {
            SurfaceVertex rVertex = groundData.vertices[i];
            Vector2 point = rVertex.point;
            CeilingParameters parameters = area.CeilingParameters;
            Vector2 peakPoint = peakData.GetInterpolatedPeakData(point.x);
            // Generator noise plus lift is clamped at zero, so the total height is never below
            // caveHeight.
            float shapeOffset = Mathf.Max(0, GenerateShape(point.x, area.areaStartForGenerators.x, parameters.generators) + parameters.generatorLift);
            float height =
                parameters.caveHeight + shapeOffset;
            float decreaseAmount = 0;
            float dropAmount = 0;
            float ratio = MathUtils.MapClampedTo01(point.x, area.segmentStart.x, area.segmentEnd.x);
            if (!hasCeilingBefore && !hasCeilingAfter)
            {
                dropAmount = ratio < 0.5 ? (0.5f - ratio) * 2 : (ratio - 0.5f) * 2;
            }
            else if (!hasCeilingBefore)
            {
                dropAmount = 1 - ratio;
            }
            else if (!hasCeilingAfter)
            {
                dropAmount = ratio;
            }
            dropAmount = Mathf.Pow(dropAmount, parameters.dropCurve);
            decreaseAmount = dropAmount * parameters.caveHeightDrop;
            // Base y is the interpolated terrain peak unless ignoreIslands, in which case it is
            // the ground vertex itself; the normal offset can also shift x.
            Vector2 p = new Vector2(point.x, parameters.ignoreIslands ? point.y : peakPoint.y) + area.surfaceNormal * height +
            Vector2.up * decreaseAmount;

            return p;
        }

        /// <summary>
        /// Sums the heights of enabled generators at worldX relative to the area's generator start,
        /// passing 1000000 as the third argument.
        /// </summary>
        internal float GenerateShape(float worldX, float areaX, List<GeneratorDefinition> generators)
        {
            float yAdjustment = 0;
            for (int i = 0; i < generators.Count; i++)
            {
                GeneratorDefinition def = generators[i];
                if (!def.enabled)
                    continue;
                yAdjustment += def.GetHeightAtX(worldX, areaX, 1000000f);
            }
            return yAdjustment;
        }

        /// <summary>
        /// Returns a single-entry list holding the optimised outline; for an inactive segment that
        /// entry is null.
        /// </summary>
        public List<IList<SurfaceVertex>> GetOptimisedVertexData(int segmentIndex)
        {

            List<IList<SurfaceVertex>> result = new List<IList<SurfaceVertex>>();
            result.Add(DataFor(segmentIndex).optimisedVertices);

            return result;
        }

        public Bounds GetShapeBounds(int segmentIndex)
        {
            SurfaceVertex[] vertices = DataFor(segmentIndex).vertices;
            if (vertices == null)
            {
                return new Bounds();
            }
            return MeshHelpers.CalculateBounds(vertices);
        }


        public MeshHelpers.ShapeType GetShapeType()
        {
            return MeshHelpers.ShapeType.Ceiling;
        }

        public override void DebugDraw(int index)
        {
            DataFor(index).DebugDraw(index);
        }

        /// <summary>
        /// Looks up the raw vertex using the base-class segment and in-segment index helpers; the
        /// raw array includes any cap vertices.
        /// </summary>
        internal SurfaceVertex CeilingVertexAtX(float x)
        {
            int segmentIndex = SegmentForX(x);
            int vertexIndex = VertexForXInSegment(x, segmentIndex);
            CeilingData data = DataFor(segmentIndex);
            return data.vertices[vertexIndex];
        }
    }
}
