/*
 * Replaces the gradient sprite's material with one using the Custom/Unlit-NoDepthWrite shader and
 * keeps its texture. It places the sprite in the Parallax8 sorting layer at the given render queue
 * and scales it to cover the perspective plane.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class BackgroundGradient : BackgroundAsset {

    public BackgroundGradient() {
    }
    public void Initialize(Vector2 perspectivePlaneSize, int renderQueue) {
        Initialize(renderQueue);

        if (spriteObject != null) {
            var spriteGradient = spriteObject.GetComponent<SpriteRenderer>();
            var currentMaterial = spriteGradient.material.mainTexture;
            spriteGradient.material = new Material(Shader.Find("Custom/Unlit-NoDepthWrite"));
            spriteGradient.material.mainTexture = currentMaterial;
            spriteGradient.sortingOrder = 0;
            spriteGradient.material.renderQueue = renderQueue;
            spriteGradient.sortingLayerName = "Parallax8";

            float screenHeight = Screen.height;
            // Dividing by bounds shrunk by (H − 2)/H makes the scale slightly larger than an exact
            // fit. At H = 1080 the factor is about 0.998.
            Vector3 bounds = spriteGradient.bounds.size * ((screenHeight - 2) / screenHeight);
            var localScale = new Vector3(perspectivePlaneSize.x / bounds.x, perspectivePlaneSize.y / bounds.y, 1);
            spriteObject.transform.localScale = localScale;
        }
    }
}
