/*
 * Sets a render queue from depth once at start: 3000 plus the floor of minus ten times world z, so
 * z −2.5 gives 3025. It applies to a UIPanel when one is present, otherwise to the renderer's
 * material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MapRenderQueueOverride : MonoBehaviour
{
    private const int baseRenderQueue = 3000;
    private const float depthMultiplier = 10;

    private void Start()
    {
        int renderQueue = baseRenderQueue + Mathf.FloorToInt(-transform.position.z * depthMultiplier);

        var panel = GetComponent<UIPanel>();
        if (panel)
        {
            // Panel attached to game object itself
            panel.startingRenderQueue = renderQueue;
        }
        else if (renderer && renderer.material)
        {
            renderer.material.renderQueue = renderQueue;
        }
    }
}
