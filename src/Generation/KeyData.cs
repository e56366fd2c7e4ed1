/*
 * The keys of one segment, each with its position, path kind and id; DebugDraw marks each key with
 * a yellow-orange cross of size 2.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class KeyData : IProviderData
    {
        public static Color color = new Color(1, 0.85f, 0.2f);

        public readonly IList<KeyPoint> keys;

        public KeyData(IList<KeyPoint> keys)
        {
            this.keys = keys;
        }

        public void DebugDraw()
        {
            foreach (var key in keys)
            {
                DebugUtils.DrawCross(key.providerPoint.position, color, 2);
            }
        }
    }
}
