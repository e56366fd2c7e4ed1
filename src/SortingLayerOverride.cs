/*
 * Applies the configured sorting layer name and order to the renderer once at start.
 */
using UnityEngine;

public class SortingLayerOverride : MonoBehaviour
{
	public string sortingLayer;
	public int sortingOrder = 0;
	
	// Use this for initialization
	void Start ()
	{
		if (renderer)
		{
			renderer.sortingLayerName = sortingLayer;
			renderer.sortingOrder = sortingOrder;
		}
	}
}
