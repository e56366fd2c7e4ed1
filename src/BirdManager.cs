using System;
using System.Collections.Generic;
using UnityEngine;

// Creates the player's bird for a flight from the prefab mapped to its type, at the level's start position, and
// destroys it again; it keeps SingletonManager.Player pointing at the active bird.
public class BirdManager : MonoBehaviour
{
	[Serializable]
	public class BirdMapping
	{
		public BirdType type;
		public string prefabName;
	}

	public List<BirdMapping> birds = new List<BirdMapping>();

	public Bird activeBird { get; private set; }

	public BirdType birdType { get; private set; }

	public void Activate(BirdType type)
	{
		DestroyCurrentlyActiveBird();
		birdType = type;

		BirdMapping mapping = birds.Find(m => m.type == type);
		GameObject prefab = mapping != null ? Resources.Load<GameObject>(mapping.prefabName) : null;
		if (prefab == null)
		{
			Debug.LogError("No bird prefab for " + type);
			return;
		}

		LevelManager levelManager = SingletonManager.LevelManager;
		var birdObject = (GameObject)Instantiate(prefab, levelManager.initialPosition, Quaternion.Euler(0f, 0f, levelManager.initialAngle));
		activeBird = birdObject.GetComponent<Bird>();
		activeBird.type = type;
		activeBird.Initialize();
		SingletonManager.Instance.UpdatePlayerReference(activeBird);
	}

	public void DestroyCurrentlyActiveBird()
	{
		if (activeBird != null)
		{
			Destroy(activeBird.gameObject);
		}
		activeBird = null;
		SingletonManager.Instance.ClearPlayerReference();
	}
}
