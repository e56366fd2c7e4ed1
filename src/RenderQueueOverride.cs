/*
 * Sets the renderer's material render queue once at start.
 */
using UnityEngine;

public class RenderQueueOverride : MonoBehaviour
{
	[HideInInspector]
	public int renderQueue = 3000;
	
	void Start ()
	{
		if (renderer && renderer.material)
		{
			// Reading renderer.material gives this renderer its own material copy, so the change
			// does not reach other objects sharing the material.
			renderer.material.renderQueue = renderQueue;
		}
	}
}
