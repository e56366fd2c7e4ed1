/*
 * Holds the decorations chosen for one segment; DebugDraw marks each one with a green ray two
 * units long along its ground normal.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class DecorationData
    {
        public readonly List<DecorationInfo> decorations;

        public DecorationData(List<DecorationInfo> decorations)
        {
            this.decorations = decorations;
        }

        public void DebugDraw()
        {
            foreach (var decoration in decorations)
            {
                Debug.DrawRay(decoration.vertex.point, decoration.vertex.normal * 2, Color.green);
            }
        }
    }
}
