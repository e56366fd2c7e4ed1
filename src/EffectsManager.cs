/*
 * Plays particle and sound effects in response to Messenger events for coin groups, reaching the
 * distance target, and level or tutorial finish. Effect objects come from the shared pool, and
 * each particle system is stopped, cleared and replayed so a reused instance starts fresh.
 * Subscriptions made in Awake are removed in OnDestroy.
 */
using System.Collections;
using State;
using UnityEngine;

public class EffectsManager : MonoBehaviour
{
	public Transform particlesTargetReached;
	public GameObject particlesCoinGroupCollected;
	public GameObject finishFireworks;
	public GameObject bonusCoin;

	public bool particlesOnGUI;
	/// <summary>
	/// Sets how far the GUI effect trails behind the camera: 0 keeps it at the camera offset, 1
	/// leaves it where it spawned.
	/// </summary>
	[Range(0, 1)] public float particlesOnGUILeaveBehindAmount;

	public Vector3 targetReachedCameraDisplacement = new Vector3(0, 0, 20);

	void Awake()
	{
		Messenger.distanceTargetReached += OnDistanceTargetAchieved;
		Messenger.coinGroupCollected += OnCoinGroupCollected;
		Messenger.finished += OnFinished;
		Messenger.tutorialFinish += OnFinished;
	}

	void OnDestroy()
	{
		Messenger.distanceTargetReached -= OnDistanceTargetAchieved;
		Messenger.coinGroupCollected -= OnCoinGroupCollected;
		Messenger.finished -= OnFinished;
		Messenger.tutorialFinish -= OnFinished;
	}

	private void OnCoinGroupCollected(int bonusCoinCount)
	{
		var particleGameObject = SingletonManager.PoolManager.Take(particlesCoinGroupCollected, this, FrontOfTransform(SingletonManager.Player.transform));
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("CoinGroup");
		var particleSystem = particleGameObject.GetComponent<ParticleSystem>();
		// A pooled system may still hold particles from its last use, so Stop and Clear come
		// before Play.
		particleSystem.Stop();
		particleSystem.Clear();
		particleSystem.Play();
	}

	public void OnFinished()
	{
		// Captured once, so all bursts centre on where the player was at the finish, even if the
		// player keeps moving.
		var playerPosition = SingletonManager.Player.transform.position;

		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("LevelUpFireworks");
		// Five bursts, scheduled at 0, 0.2, 0.4, 0.6 and 0.8 seconds.
		for (var i = 0; i < 5; i++)
		{
			SingletonManager.TimeManager.NotifyAfter(i*0.2f, () =>
			{
				const int yOffset = 10;
				// Scaling the unit circle by (3, 10) spreads bursts up to 3 units sideways and 10
				// vertically, with no z offset.
				var randomOffset = Vector3.Scale(Random.insideUnitCircle, new Vector2(3, yOffset));
				var fireworks = SingletonManager.PoolManager.Take(finishFireworks, this, playerPosition + randomOffset);
				foreach (var particleSystem in fireworks.GetComponentsInChildren<ParticleSystem>())
				{
					particleSystem.Stop();
					particleSystem.Clear();
					particleSystem.Play();
				}
			});
		}
	}

	private static Vector3 FrontOfTransform(Transform playerTransform)
	{
		// Two units along the player's right and 0.1 behind.
		return playerTransform.position + playerTransform.right*2 - playerTransform.forward*0.1f;
	}

	void OnDistanceTargetAchieved()
	{
		if (SingletonManager.LevelManager.currentLevel.levelParameters.Identifier.levelType == LevelType.Tutorial)
		{
			// Do not show the particle effect in the tutorial, because it is confusing for the user
			return;
		}
		var player = SingletonManager.Player;

		var particle = SingletonManager.PoolManager.Take(particlesTargetReached.gameObject, this);

		if (particlesOnGUI)
		{
			var cam = SingletonManager.MainCamera;
			particle.transform.parent = cam.transform;

			var origPos = cam.transform.position + targetReachedCameraDisplacement;
			particle.transform.position = origPos;

			if (particlesOnGUILeaveBehindAmount > 0f)
			{
				// The follow coroutine runs only when some lag is wanted.
				StartCoroutine(TargetReachedParticlesFunc(particle, origPos));
			}
		}
		else
		{
			// Placed on the ground under a point 4 units along x and 1.5 below the player.
			var fracturePoint = SingletonManager.LevelManager.GroundPoint(player.transform.position + new Vector3(4, -1.5f, 0));
			particle.transform.position = fracturePoint;
		}
	}

	IEnumerator TargetReachedParticlesFunc(GameObject efx, Vector3 origPos)
	{
		var poolable = efx.GetComponent<Poolable>();
		var cam = SingletonManager.MainCamera;
		// Runs every frame until the pool takes the object back. Lerp(newPos, origPos, t) moves t
		// of the way from the camera-tracking spot toward the spawn spot; with t = 0.25 it sits a
		// quarter of the way back.
		while (poolable.IsTaken())
		{
			var newPos = cam.transform.position + targetReachedCameraDisplacement;

			var actualPos = Vector3.Lerp(newPos, origPos, particlesOnGUILeaveBehindAmount);
			efx.transform.position = actualPos;

			yield return null;
		}
	}
}
