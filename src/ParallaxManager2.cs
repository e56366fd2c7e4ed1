/*
 * Builds one ParallaxLayer2 for each layer of the current definition and updates every layer each
 * frame. UpdateParallax returns all pooled elements, swaps the definition and rebuilds the layers.
 * In debug mode the layers are rebuilt every frame, and gizmos draw lines from the camera to the z
 * = 0 plane at the viewport's left and right edges.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParallaxManager2 : MonoBehaviour
{
    public bool debugMode;

    private ParallaxDefinition parallaxDefinition;
    private List<ParallaxLayer2> layers = new List<ParallaxLayer2>();

    internal void Start()
    {
        // The definition is assigned only in UpdateParallax, so no layers exist until that is
        // called.
        if (parallaxDefinition != null)
        {
            // The index sets each layer's sorting layer and render queue.
            int index = 0;
            foreach (LayerDefinition layerDefinition in parallaxDefinition.layers)
            {
                var layer = new ParallaxLayer2(parallaxDefinition, index, layerDefinition);
                layers.Add(layer);
                index++;
            }
        }
    }

    public void UpdateParallax(ParallaxDefinition parallax)
    {
        // Stopping first returns elements under the old layer definitions before they are
        // replaced.
        Stop();
        parallaxDefinition = parallax;
        Start();
    }

    internal void Stop()
    {
        foreach (ParallaxLayer2 layer in layers)
        {
            layer.Clear();
        }
        layers.Clear();
    }

    private void Update()
    {
        if (debugMode)
        {
            // Rebuilding every frame recreates each element from scratch, so edits to the
            // definition show at once.
            Stop();
            Start();
        }

        foreach (ParallaxLayer2 layer in layers)
        {
            layer.Update();
        }
    }

    private void OnDrawGizmos()
    {
        if (!debugMode)
        {
            return;
        }

        var camera = SingletonManager.MainCamera;
        Ray rayLeft = camera.ViewportPointToRay(new Vector3(0, 0.5f, camera.farClipPlane));
        Ray rayRight = camera.ViewportPointToRay(new Vector3(1, 0.5f, camera.farClipPlane));
        // Lines end on the z = 0 plane rather than on each layer's own plane.
        Vector3 intersectLeft = MathUtils.ProjectToZPlane(rayLeft, 0);
        Vector3 intersectRight = MathUtils.ProjectToZPlane(rayRight, 0);
        Debug.DrawLine(rayLeft.origin, intersectLeft, Color.green);
        Debug.DrawLine(rayRight.origin, intersectRight, Color.red);
    }
}
