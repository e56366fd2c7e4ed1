// Stand-in for UnityEngine.LayerMask (the engine is not available here): the layer names the game asks for, with fixed numbers.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Fixed here, while Unity takes layer names and numbers from the project's settings.
        /// </summary>
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 },
            { "Ground", 8 }, { "PlayerMesh", 9 }, { "Collectibles", 10 }, { "Hazard", 11 }, { "Shield", 12 },
            { "UI Layer", 13 }, { "Everyplay UI", 14 }, { "Everyplay UI Front", 15 }, { "MapIconsLayer", 16 },
        };

        private int m_Mask;

        public static int NameToLayer(string layerName)
        {
            int layer;
            return layerName != null && Layers.TryGetValue(layerName, out layer) ? layer : -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int mask)
        {
            LayerMask m;
            m.m_Mask = mask;
            return m;
        }
    }
}
