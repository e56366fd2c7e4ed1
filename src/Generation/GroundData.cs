/*
 * Stores one ground segment's surface vertices plus a simplified copy made once at construction;
 * the copy only feeds debug drawing, while nearest-vertex lookups scan the full list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class GroundData
    {
		public GroundData(CachedList<SurfaceVertex> vertices)
		{
			this.vertices = vertices;
            this.optimisedVertices = MeshHelpers.OptimizeShape(vertices);
		}

        public CachedList<SurfaceVertex> vertices { get; private set; }
        public readonly List<SurfaceVertex> optimisedVertices;

        public void DebugDraw(int index)
        {
            // Parity colouring tells neighbouring segments apart.
            Color color = (index % 2 == 0) ? Color.red : Color.green;
            SurfaceVertexUtils.DebugDraw(optimisedVertices, color, false);
        }

        public SurfaceVertex NearestSurfaceVertex(Vector2 point)
        {
            // Linear scan on squared distance; strict less-than keeps the earliest vertex on ties,
            // and the list must hold at least one vertex.
            int resultIndex = 0;
            float resultSquaredDistance = float.MaxValue;
            for (int i = 0; i < vertices.Count; i++)
            {
                float squaredDistance = (vertices[i].point - point).sqrMagnitude;
                if (squaredDistance < resultSquaredDistance)
                {
                    resultSquaredDistance = squaredDistance;
                    resultIndex = i;
                }
            }
            return vertices[resultIndex];
        }
    }
}
