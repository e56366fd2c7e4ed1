using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // One floating island: its closed outline, clockwise, with outward normals.
    public class SingleIslandData
    {
        public readonly IList<SurfaceVertex> vertices;

        public SingleIslandData(IList<SurfaceVertex> vertices)
        {
            this.vertices = vertices;
        }

        public void DebugDraw(int index)
        {
            SurfaceVertexUtils.DebugDraw(vertices, index % 2 == 0 ? Color.blue : Color.cyan, true);
        }
    }
}
