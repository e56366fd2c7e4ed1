/*
 * Holds one segment's ceiling outline and the inspector settings that shape it. CeilingData keeps
 * the raw vertices plus a simplified copy from MeshHelpers.OptimizeShape, which is used for
 * drawing and shape queries. Null vertices mark a segment without ceiling; IsActive reports this
 * and DebugDraw skips it. CeilingParameters supplies the cave height, the drop toward ceiling-less
 * neighbours and the noise generators that CeilingProvider consumes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{

    public class CeilingData
    {
        public readonly List<SurfaceVertex> optimisedVertices;
        public CeilingData(SurfaceVertex[] vertices)
        {
            this.vertices = vertices;
            if (vertices != null)
            {
                optimisedVertices = MeshHelpers.OptimizeShape(vertices);
            }
        }

        public SurfaceVertex[] vertices { get; private set; }

        public MinMaxBucket bucketBounds { get; set; }

        public bool IsActive
        {
            get
            {
                return vertices != null;
            }
        }

        public void DebugDraw(int index)
        {
            if (vertices == null)
                return;
            // Alternating colours by segment index make neighbouring segments distinguishable.
            Color color = index % 2 == 0 ? Color.red : Color.green;
            SurfaceVertexUtils.DebugDraw(optimisedVertices, color, false);
        }
    }

    [System.Serializable]
    public class CeilingParameters
    {
        public bool enabled;

        [Range(0, 70)]
        public float generatorLift;

        public bool ignoreIslands;

        [Range(1, 20)]
        public float caveHeight = 10;

        [Range(0, 150)]
        public float caveHeightDrop = 50;

        [Range(0.5f, 6f)]
        public float dropCurve = 1f;

        public List<GeneratorDefinition> generators = new List<GeneratorDefinition>();

    }
}
