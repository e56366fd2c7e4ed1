/*
 * Keeps two parallel lists, the captured collectibles and their current speeds, whose indexes must
 * stay aligned: Capture appends to both, Release removes from both. Each frame Update first
 * captures every collider on the Collectibles layer within the current radius. It then moves each
 * captured item toward the bird, dropping items that are gone, vanishing or inactive.
 */
using System.Collections.Generic;
using UnityEngine;

// The bird's magnet: collectibles within its radius (30 while the super magnet is on) and those handed to Capture
// fly to the bird, faster and faster, and are collected when they reach it.
public class Magnet : MonoBehaviour
{
	public float radius = 5f;
	public float startSpeed = 10f;
	public float acceleration = 60f;
	public float collectDistance = 1f;

	private readonly List<AbstractCollectible> captured = new List<AbstractCollectible>();
	private readonly List<float> speeds = new List<float>();
	private bool superMagnet;

	public void EnableSuperMagnet()
	{
		superMagnet = true;
	}

	public void DisableSuperMagnet()
	{
		superMagnet = false;
	}

	public void Capture(Collider collider)
	{
		AbstractCollectible collectible = collider.GetComponent<AbstractCollectible>();
		// Items that are already vanishing or already captured are skipped, so each one is pulled
		// by one entry only.
		if (collectible == null || collectible.IsVanishing || captured.Contains(collectible))
		{
			return;
		}
		captured.Add(collectible);
		speeds.Add(startSpeed);
	}

	public bool CapturedCollectiblesContains(AbstractCollectible.Type collectibleType)
	{
		return captured.Exists(c => c != null && c.CollectibleType == collectibleType);
	}

	private void Update()
	{
		// While the player is not alive, everything captured is dropped and nothing is pulled.
		if (!SingletonManager.StateManager.Alive)
		{
			captured.Clear();
			speeds.Clear();
			return;
		}

		float currentRadius = superMagnet ? SuperMagnet.SuperMagnetRadius : radius;
		foreach (Collider collider in Physics.OverlapSphere(transform.position, currentRadius, 1 << LayerMask.NameToLayer("Collectibles")))
		{
			Capture(collider);
		}

		Vector3 target = transform.position;
		// Walks backwards because Release removes the entry at i.
		for (int i = captured.Count - 1; i >= 0; i--)
		{
			AbstractCollectible collectible = captured[i];
			if (collectible == null || collectible.IsVanishing || !collectible.gameObject.activeInHierarchy)
			{
				Release(i);
				continue;
			}
			speeds[i] += acceleration * Time.deltaTime;
			Vector3 position = collectible.transform.position;
			// The target takes the item's own z, so it moves and is measured in its own plane.
			target.z = position.z;
			Vector3 toTarget = target - position;
			float step = speeds[i] * Time.deltaTime;
			collectible.transform.position = toTarget.magnitude > step ? position + toTarget.normalized * step : target;
			// Collected when the distance left after this step is within collectDistance: 1.5 away
			// with a step of 0.8 leaves 0.7, which is within 1. Release runs first, so the lists
			// are settled before CollectedByPlayer is called.
			if (toTarget.magnitude - step <= collectDistance)
			{
				Release(i);
				collectible.CollectedByPlayer(true);
			}
		}
	}

	private void Release(int index)
	{
		captured.RemoveAt(index);
		speeds.RemoveAt(index);
	}
}
