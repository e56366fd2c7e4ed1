/*
 * Builds and queries the ground surface one segment at a time, turning each segment's ground
 * points from the GroundPointProvider into SurfaceVertex entries that pair every point with a unit
 * normal. Generate needs the neighbouring segments' points for its first and last normals, so
 * producing segment n also reads segments n-1 and n+1 from the point provider. Queries go through
 * the base class's DataFor and its segment and vertex lookups, and they return stored vertices
 * rather than interpolated ones. The same data feeds mesh building through GetOptimisedVertexData,
 * GetShapeBounds and the shape type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation {
    public class GroundProvider : AbstractProvider<GroundData>, ICollectiblePathBaseSurface, IShapeProvider {
        GroundPointProvider groundPointProvider;

        public GroundProvider(CommonParameters commonParameters, GroundPointProvider groundPointProvider)
            : base(commonParameters) {
            this.groundPointProvider = groundPointProvider;
        }

        protected override GroundData Generate(int segmentIndex) {
            var groundPointData = groundPointProvider.DataFor(segmentIndex);
            var points = groundPointData.points;
            var pointsCount = points.Length;

            var vertices = new CachedList<SurfaceVertex>(pointsCount);

            // These three calls must run in this order, because each appends to vertices and
            // CalculateLastNormal works out its point index from how many vertices are already
            // there.
            CalculateFirstNormal(vertices, segmentIndex, points);
            CalculateMiddleNormals(vertices, points);
            CalculateLastNormal(vertices, segmentIndex, points);

            return new GroundData(vertices);
        }

        void CalculateLastNormal(IList<SurfaceVertex> vertices, int segmentIndex, IList<Vector2> points) {
            var next = groundPointProvider.DataFor(segmentIndex + 1).points[1];

            // After the first and middle steps count equals pointsCount - 1, so this pairs the
            // final point with its predecessor and with index 1 of the next segment, mirroring the
            // Count - 2 lookup in CalculateFirstNormal.
            var count = vertices.Count;
            vertices.Add(Vertex(points[count - 1], points[count], next));
        }

        void CalculateFirstNormal(IList<SurfaceVertex> vertices, int segmentIndex, IList<Vector2> points) {
            Vector2 previous;
            // Segment 0 has no predecessor, so previous reuses points[0] and the tangent becomes
            // the forward difference points[1] - points[0].
            if (segmentIndex == 0) {
                previous = points[0];
            } else {
                IList<Vector2> prevPoints = groundPointProvider.DataFor(segmentIndex - 1).points;
                previous = prevPoints[prevPoints.Count - 2];
            }

            vertices.Add(Vertex(previous, points[0], points[1]));
        }

        static void CalculateMiddleNormals(IList<SurfaceVertex> vertices, IList<Vector2> points) {
            var pointsCount = points.Count;
            for (int i = 1; i < pointsCount - 1; i++) {
                vertices.Add(Vertex(points[i - 1], points[i], points[i + 1]));
            }
        }

        static SurfaceVertex Vertex(Vector2 previous, Vector2 current, Vector2 next) {
            // The tangent is a central difference from previous to next, turned 90°
            // counterclockwise; e.g. previous (0,0) and next (2,2) give normal (-0.707, 0.707), so
            // for ground running left to right the normal points up.
            var deltaVector = (next - previous).normalized;
            var normal = new Vector2(-deltaVector.y, deltaVector.x);
            return new SurfaceVertex(current, normal);
        }

        internal SurfaceVertex GroundVertexAtX(float x) {
            var index = SegmentForX(x);
            var vertexIndex = VertexForXInSegment(x, index);
            var data = DataFor(index);
            return data.vertices[vertexIndex];
        }

        internal SurfaceVertex FindClosestGroundVertex(Vector2 worldPos) {
            var placeOnGround = GroundVertexAtX(worldPos.x);
            var closestDistance = Vector2.Distance(worldPos, placeOnGround.point);

            // Any vertex closer than the one at worldPos.x must lie within closestDistance of it
            // horizontally, so only vertices between these x bounds are scanned, moving on to the
            // next segment whenever the index passes the end of the current one.
            var segmentXMin = worldPos.x - closestDistance;
            var segmentXMax = worldPos.x + closestDistance;

            var segmentIndexMin = SegmentForX(segmentXMin);
            var segmentVertexIndexMin = VertexForXInSegment(segmentXMin, segmentIndexMin);

            var segmentIndexMax = SegmentForX(segmentXMax);
            var segmentVertexIndexMax = VertexForXInSegment(segmentXMax, segmentIndexMax);

            var segmentIndex = segmentIndexMin;
            var segmentVertexIndex = segmentVertexIndexMin;

            while (segmentIndex != segmentIndexMax || segmentVertexIndex != segmentVertexIndexMax) {
                var data = DataFor(segmentIndex);
                var vertex = data.vertices[segmentVertexIndex];

                var distance = Vector2.Distance(worldPos, vertex.point);
                if (distance < closestDistance) {
                    closestDistance = distance;
                    placeOnGround = vertex;
                }

                segmentVertexIndex++;
                if (segmentVertexIndex >= data.vertices.Count) {
                    segmentIndex++;
                    segmentVertexIndex = 0;
                }
            }

            return placeOnGround;
        }


        public List<IList<SurfaceVertex>> GetOptimisedVertexData(int segmentIndex) {
            var vertices = new List<IList<SurfaceVertex>> {
                DataFor(segmentIndex).optimisedVertices
            };
            return vertices;
        }

        public MeshHelpers.ShapeType GetShapeType() {
            return MeshHelpers.ShapeType.Ground;
        }

        public Bounds GetShapeBounds(int segmentIndex) {
            var vertices = DataFor(segmentIndex).vertices;
            return vertices == null ? new Bounds() : MeshHelpers.CalculateBounds(vertices);
        }

        public override void DebugDraw(int index) {
            DataFor(index).DebugDraw(index);
        }

        #region ICollectiblePathBaseSurface implementation

        public SurfaceVertex SurfaceVertexAtX(float x) {
            return GroundVertexAtX(x);
        }

        public void NearestVertex(Vector2 position) {
        }

        #endregion

    }
}
