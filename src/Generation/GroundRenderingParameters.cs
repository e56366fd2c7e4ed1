/*
 * Holds the ground's rendering settings as a serializable Unity class, so its public fields and
 * their defaults can be edited in the inspector.
 */
using UnityEngine;

namespace Generation {
    [System.Serializable]
    public class GroundRenderingParameters {
        public Material wallMaterial;
        /// <summary>
        /// Unlike the other fields, this one is hidden from the inspector.
        /// </summary>
        [HideInInspector]
        public Material wallMaterialInstance;
        public Material surfaceMaterial;
        public Material surfaceFogMaterial;
        public float surfaceAboveGround = 0f;
        public float surfaceFogHeight = 22;
        public float surfaceFogAboveGround = 6.0f;
        public float surfaceTextureScale = 0.05f;
        public float surfaceTextureLimit = 0.375f;
        public float surfaceHeight = 5;
        public Color32 wallShadowColor = new Color32(0, 16, 16, 255);
        public float wallShadowDistance = 8;
    }
}
