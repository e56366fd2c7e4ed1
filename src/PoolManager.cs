/*
 * Object pooling for Unity prefabs: WarmupPoolables creates inactive instances in advance, Take
 * hands out an idle instance (or builds a new one) to an owner, and Return deactivates it and
 * queues it again under its prefab. Each instance carries a Poolable component that records its
 * prefab and current owner. The pool dictionary holds only idle instances, while prefabToCount
 * counts every instance ever built, which SuggestPoolIncrease compares with each prefab's
 * initialPoolSize. EnableByTag keeps a per-tag active state that Take reapplies to later
 * instances. DestroyAllPoolables wipes everything and re-arms warmup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PoolManager : MonoBehaviour
{

	/// <summary>
	/// The prefabs seen by the last warmup (common ones first); only WarmupPoolables assigns it,
	/// and SuggestPoolIncrease reads it.
	/// </summary>
	private List<Poolable> initializedPoolables;

	public List<Poolable> commonPoolables = new List<Poolable>();
	/// <summary>
	/// Idle instances per prefab; Take removes from the front and Return appends at the back, so
	/// the instance idle longest is reused first.
	/// </summary>
	private Dictionary<GameObject, LinkedList<Poolable>> pool = new Dictionary<GameObject, LinkedList<Poolable>>();
	/// <summary>
	/// Total instances built per prefab, including taken ones; it also numbers instance names.
	/// </summary>
	private Dictionary<GameObject, int> prefabToCount = new Dictionary<GameObject, int>();
	/// <summary>
	/// Every instance built, taken or idle, for EnableByTag and DestroyAllPoolables.
	/// </summary>
	private List<Poolable> allPoolables = new List<Poolable>();
	private Dictionary<string, bool> tagToEnabled = new Dictionary<string, bool>();
	private bool warmupNeeded = true;

	public void Start()
	{
		// Each collision triggers a check of instance counts against the configured pool sizes.
		State.Messenger.collided += SuggestPoolIncrease;
	}

	public void WarmupPoolables(IEnumerable<GameObject> prefabs)
	{
		if (!warmupNeeded)
		{
			// Already warmed up, don't need to set up again
			return;
		}
		
		if (SingletonManager.debug)
		{
			Debug.Log("Warming up poolables");
		}

		// Built fresh on each warmup.
		initializedPoolables = new List<Poolable>();
		initializedPoolables.AddRange(commonPoolables);
		foreach (GameObject gameObject in prefabs)
		{
			if (gameObject != null)
			{
				initializedPoolables.Add(gameObject.GetComponent<Poolable>());
			}
		}

		foreach (Poolable poolable in initializedPoolables)
		{
			var go = poolable.gameObject;
			LinkedList<Poolable> poolableForPrefab;
			if (!pool.TryGetValue(go, out poolableForPrefab))
			{
				poolableForPrefab = new LinkedList<Poolable>();
				pool.Add(go, poolableForPrefab);
			}

			// Instantiate the prefabs in advance to minimize hiccups
			for (var i = poolableForPrefab.Count; i < poolable.initialPoolSize; ++i)
			{
				Poolable poolableToAdd = InstantiatePoolable(go);
				poolableToAdd.gameObject.SetActive(false);
				poolableForPrefab.AddLast(poolableToAdd);
			}
		}
		// Later calls return early until DestroyAllPoolables sets this back to true.
		warmupNeeded = false;
	}

	private void SuggestPoolIncrease()
	{
		// Example: a prefab with initialPoolSize 10 that has been instantiated 12 times logs "10
		// => 12"; a prefab missing from the warmed-up list logs -1 as its current size.
		foreach (KeyValuePair<GameObject, int> keyValuePair in prefabToCount)
		{
			bool enough = false;
			int current = -1;
			foreach (Poolable initializedPoolable in initializedPoolables)
			{
				if (initializedPoolable.gameObject == keyValuePair.Key)
				{
					current = initializedPoolable.initialPoolSize;
					if (keyValuePair.Value <= current)
					{
						enough = true;
						break;
					}
				}
				
			}

			if (!enough && SingletonManager.debug)
			{
				Debug.LogWarning("Consider increasing pool size for " + keyValuePair.Key.name + ": " + current + " => " + keyValuePair.Value);
			}
		}
	}

	public GameObject Take(GameObject prefab, object owner, Vector3? position = null)
	{
		LinkedList<Poolable> available = null;
		Poolable takenPoolable = null;
		
		if (pool.TryGetValue(prefab, out available))
		{
			if (available.Count > 0)
			{
				takenPoolable = available.First();
				available.RemoveFirst();
			}
			else
			{
				// Pool exhausted: a new instance is built, and it joins the idle list once it is
				// returned.
				takenPoolable = InstantiatePoolable(prefab);
			}
		}
		else
		{
			// Registering an empty list lets Return store this prefab's instances later; without
			// it they would be dropped on return.
			pool.Add(prefab, new LinkedList<Poolable>());
			takenPoolable = InstantiatePoolable(prefab);
		}

		takenPoolable.TakenBy(owner);


		GameObject derp = takenPoolable.gameObject;
		if (position.HasValue)
		{
			derp.transform.position = position.Value;
		}
		// Activated before the message so receivers run on a live object.
		derp.SetActive(true);
		
		derp.SendMessage("InstantiatedFromPool", SendMessageOptions.DontRequireReceiver);
		// Applied after the message, so a disabled tag leaves the object inactive even though it
		// was just handed out.
		if (tagToEnabled.ContainsKey(derp.tag))
		{
			if (SingletonManager.debug)
			{
				Debug.Log("EnableByTag: " + derp.tag + " " + tagToEnabled[derp.tag]);
			}
			derp.SetActive(tagToEnabled[derp.tag]);
		}

		return derp;
	}

	public void Return(GameObject returnedObject, object returningOwner)
	{
		// Nested poolables are moved back under the manager first, so deactivating this object
		// does not take them along; this happens even when the return is rejected below.
		Poolable[] poolableChildren = returnedObject.GetComponentsInChildren<Poolable>(true);
		foreach (Poolable poolable in poolableChildren)
		{
			if (poolable.gameObject != returnedObject)
			{
				poolable.transform.parent = transform;
			}
		}
		
		Poolable returnedPoolable = returnedObject.GetComponent<Poolable>();
		
		if (!returnedPoolable.IsTaken())
		{
			Debug.LogError("Pool: " + returningOwner + " tried to return " + returnedObject + " which was already returned.");
			return;
		}
		
		// Receivers get the message while the object is still active, then it is deactivated.
		returnedObject.SendMessage("ReturnedToPool", SendMessageOptions.DontRequireReceiver);
		returnedObject.SetActive(false);

		returnedPoolable.ReturnedBy(returningOwner);
		
		LinkedList<Poolable> returned;
		// After DestroyAllPoolables clears the pool, this lookup fails and the instance is not
		// queued again.
		if (pool.TryGetValue(returnedPoolable.prefab, out returned))
		{
			returned.AddLast(returnedPoolable);
		}
	}

	private Poolable InstantiatePoolable(GameObject prefab)
	{
		if (prefab == null)
		{
			Debug.LogError("Prefab not defined");
			return null;
		}

		var go = (GameObject)Instantiate(prefab);
		// Instances live under the manager, which is also where Return moves nested poolables.
		go.transform.parent = transform; // Define them as children

		var poolable = go.GetComponent<Poolable>();
		if (!poolable)
		{
			Debug.LogError("Tried to pool " + prefab + " which doesn't have the \"Poolable\" monobehaviour");
		}

		poolable.prefab = prefab;
		int prefabCount = 0;
		if (!prefabToCount.TryGetValue(prefab, out prefabCount))
		{
			prefabToCount.Add(prefab, 0);
		}
		// The count is read before the increment, so the first instance of "Bullet" is named
		// "Bullet (0)" and the third "Bullet (2)".
		poolable.name = prefab.name + " (" + prefabCount + ")";
		prefabToCount[prefab]++;
		allPoolables.Add(poolable);
		return poolable;
	}

	public void EnableByTag(string poolableTag, bool toEnabled)
	{
		if (SingletonManager.debug)
		{
			Debug.Log("EnableByTag: " + poolableTag + " " + toEnabled);
		}
		// Remembered so that future Take calls apply the same state.
		tagToEnabled[poolableTag] = toEnabled;
		foreach (Poolable poolable in allPoolables)
		{
			// Matches every tracked instance, including idle ones still in the pool.
			if (poolable.tag.Equals(poolableTag))
			{
				poolable.gameObject.SetActive(toEnabled);
			}
		}
	}

	internal void DestroyAllPoolables()
	{
		foreach (Poolable poolable in allPoolables)
		{
			// Skips instances already destroyed elsewhere, which Unity reports as null.
			if (poolable != null)
			{
				Destroy(poolable.gameObject);
			}
		}
		allPoolables.Clear();
		pool.Clear();
		// commonPoolables is kept, so the next warmup rebuilds it.
		prefabToCount.Clear();
		
		// Need to be warmedup since these are new instances
		warmupNeeded = true;
	}
}
