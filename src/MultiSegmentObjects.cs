/*
 * Manages objects that span several segments. A static object is moved under a new child holder
 * whose disabled trigger box matches its bounds. A dynamic object is listed and, if poolable,
 * handed to this owner. When a segment is destroyed, holders and dynamic objects lying left of its
 * last x are removed: poolables go back to the pool manager and the rest are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiSegmentObjects : MonoBehaviour
{
	private readonly List<Transform> dynamicObjects = new List<Transform>();

	public void AddStatic(GameObject obj, Bounds bounds)
	{
		GameObject gameObject = new GameObject("MS_" + obj.name)
		{
			transform =
			{
				position = obj.transform.position,
				parent = base.transform
			}
		};
		BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
		boxCollider.enabled = false;
		boxCollider.isTrigger = true;
		boxCollider.center = bounds.center;
		boxCollider.size = bounds.size;
		gameObject.layer = 1;
		obj.transform.parent = gameObject.transform;
	}

	public void AddDynamic(GameObject gameObject)
	{
		Poolable component = gameObject.GetComponent<Poolable>();
		if (component != null)
		{
			component.ChangeOwner(this);
		}
		dynamicObjects.Add(gameObject.transform);
	}

	public void Clear()
	{
		for (int i = 0; i < base.transform.childCount; i++)
		{
			Transform child = base.transform.GetChild(i);
			RemoveStatic(child.gameObject);
		}
		foreach (Transform dynamicObject in dynamicObjects)
		{
			// Passing false keeps the list unchanged during the foreach, which would otherwise
			// throw; the list is emptied afterwards.
			RemoveDynamicInternal(dynamicObject, false);
		}
		dynamicObjects.Clear();
	}

	public void RemoveDynamic(Transform obj)
	{
		RemoveDynamicInternal(obj);
	}

	private void RemoveDynamicInternal(Transform obj, bool removeFromList = true)
	{
		Poolable component = obj.GetComponent<Poolable>();
		if (component != null)
		{
			SingletonManager.PoolManager.Return(component.gameObject, this);
		}
		else
		{
			Object.Destroy(obj.gameObject);
		}
		if (removeFromList)
		{
			dynamicObjects.Remove(obj);
		}
	}

	public GameObject CreatePoolableObject(GameObject prefab, Vector3 position)
	{
		return SingletonManager.PoolManager.Take(prefab, this, position);
	}

	public void OnSegmentDestroyed(float segmentLastX)
	{
		for (int i = 0; i < base.transform.childCount; i++)
		{
			Transform child = base.transform.GetChild(i);
			BoxCollider boxCollider = child.collider as BoxCollider;
			// Unity reports empty bounds for a disabled collider, so the box is enabled only while
			// its world bounds are read.
			boxCollider.enabled = true;
			// A holder is removed only when its box's right edge is left of segmentLastX; for
			// example, center 10 and extents 3 give 13, which is removed when segmentLastX is 14.
			if (boxCollider.bounds.center.x + boxCollider.bounds.extents.x < segmentLastX)
			{
				RemoveStatic(child.gameObject);
			}
			boxCollider.enabled = false;
		}
		// Walking backward lets RemoveAt drop entries without skipping the next one.
		for (int i = dynamicObjects.Count - 1; i >= 0; i--)
		{
			Transform dynamicObject = dynamicObjects[i];
			if (dynamicObject.position.x < segmentLastX)
			{
				dynamicObjects.RemoveAt(i);
				RemoveDynamicInternal(dynamicObject, false);
			}
		}
	}

	private void RemoveStatic(GameObject child)
	{
		foreach (Poolable poolable in child.GetComponentsInChildren<Poolable>())
		{
			// Detaching first keeps the pooled object from being destroyed along with the holder.
			poolable.gameObject.transform.parent = null;
			SingletonManager.PoolManager.Return(poolable.gameObject, this);
		}
		child.name = "Destroyed";
		Object.Destroy(child);
	}
}
