using UnityEngine;

namespace Generation.Decorations
{
    // A decoration sprite placed on the ground, with its offset from the ground point and its scale.
    [System.Serializable]
    public class DecorationAsset
    {
        public Sprite sprite;
        public Vector3 displacement;
        public Vector3 scale = Vector3.one;
    }
}
