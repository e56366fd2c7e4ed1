/*
 * Holds a segment's islands and, once InitSurfaceData has run, a copy of the path base whose x
 * coordinates are cached in a parallel array for binary search. SurfaceVertexAtX relies on that
 * initialisation, on at least two vertices and on x values in ascending order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation {
    public class IslandData {
        public IslandData(List<SingleIslandData> islands) {
            this.islands = islands;
        }

        public List<SingleIslandData> islands { get; private set; }

        public SurfaceVertex[] PathBaseVertices { get; private set; }
        float[] pathBasePositions;

        public void DebugDraw(int index) {
            if (islands == null) return;

            foreach (var island in islands) {
                island.DebugDraw(index);
            }
        }

        public bool SurfaceIsInitialised {
            get { return pathBasePositions != null; }
        }

        internal void InitSurfaceData(IList<SurfaceVertex> pathBase) {
            pathBasePositions = new float[pathBase.Count];

            PathBaseVertices = new SurfaceVertex[pathBase.Count];
            pathBase.CopyTo(PathBaseVertices, 0);

            for (var i = 0; i < PathBaseVertices.Length; i++) {
                pathBasePositions[i] = PathBaseVertices[i].point.x;
            }
        }

        internal SurfaceVertex SurfaceVertexAtX(float x) {
            // Find indices of two closest path base vertices
            var index = System.Array.BinarySearch(pathBasePositions, x);
            // BinarySearch returns either a match index or the complement of the insertion point,
            // and clamping to 1..Length-1 keeps both index - 1 and index valid. E.g. with
            // positions [0, 10, 20] and x = 15 it yields ~2, so v1 and v2 are the vertices at 10
            // and 20 and normalisedX is 0.5.
            index = Mathf.Clamp(index >= 0 ? index : ~index, 1, PathBaseVertices.Length - 1);

            var index1 = Mathf.Clamp(index - 1, 0, PathBaseVertices.Length - 1);
            var index2 = Mathf.Clamp(index, 0, PathBaseVertices.Length - 1);

            var v1 = PathBaseVertices[index1];
            var v2 = PathBaseVertices[index2];

            // Interpolate between v1 and v2 based on delta x
            var normalisedX = (x - v1.point.x)/(v2.point.x - v1.point.x);

            // The normal belongs to the bracketing pair and is not interpolated; Vector2.Lerp
            // clamps t, so an x beyond either end returns that end's point.
            var delta = (v2.point - v1.point).normalized;
            var normal = new Vector2(-delta.y, delta.x);

            return new SurfaceVertex {
                point = Vector2.Lerp(v1.point, v2.point, normalisedX),
                normal = normal
            };
        }
    }
}
