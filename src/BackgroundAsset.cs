using UnityEngine;

// A world's backdrop (e.g. BackgroundGradient): an instance of its prefab hung in front of the main camera at
// depthPosition, drawn in the given render queue.
[System.Serializable]
public class BackgroundAsset
{
	public static float depthPosition = 900f;

	public GameObject prefab;

	protected GameObject spriteObject;

	public void Initialize(int renderQueue)
	{
		DestroyGameObject();
		if (prefab == null)
		{
			return;
		}
		spriteObject = Object.Instantiate(prefab) as GameObject;
		spriteObject.transform.parent = SingletonManager.MainCamera.transform;
		spriteObject.transform.localPosition = new Vector3(0, 0, depthPosition);
		var renderer = spriteObject.GetComponent<Renderer>();
		if (renderer != null)
		{
			renderer.material.renderQueue = renderQueue;
		}
	}

	public void DestroyGameObject()
	{
		if (spriteObject != null)
		{
			Object.Destroy(spriteObject);
			spriteObject = null;
		}
	}
}
