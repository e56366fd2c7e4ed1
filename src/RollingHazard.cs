/*
 * InitializeHazard has to run first: until then speed stays zero and the bush never moves along x.
 * Each frame, Update either re-tests the wait condition without moving, or steps along x and sets
 * the height from the ground point below. The Hazard overrides make it burst on the PlayerMesh or
 * Shield layer and push with explosionVelocity.
 */
using UnityEngine;

// A bush that rolls along the ground, forwards or (reverse) towards the bird; with overtaking on it waits until
// the bird comes near (or passes a fixed distance from the level start). It bursts on the bird or its shield.
public class RollingHazard : Hazard
{
	public float baseSpeed = 6f;
	public float radius = 0.5f;
	public float explosionVelocity = 10f;

	private bool waitForOvertake;
	private float overtakeOffset;
	private float absoluteOvertakeMeters;
	private float speed;
	private float direction;
	private float size;

	public void InitializeHazard(bool overtake, float overtakeOffset, float absoluteOvertakeMeters, float speed, bool reverse, float scale)
	{
		waitForOvertake = overtake;
		this.overtakeOffset = overtakeOffset;
		this.absoluteOvertakeMeters = absoluteOvertakeMeters;
		// The speed argument is a multiplier: 1.5 with the default baseSpeed of 6 rolls at 9 units
		// per second.
		this.speed = baseSpeed * speed;
		direction = reverse ? -1f : 1f;
		// The scaled radius keeps the centre that far above the ground and sets the spin per step.
		size = radius * scale;
		transform.localScale *= scale;
	}

	private void Update()
	{
		Bird player = SingletonManager.Player;
		if (waitForOvertake)
		{
			if (player == null)
			{
				return;
			}
			float playerX = player.transform.position.x;
			// In relative mode the bush starts once the bird is more than overtakeOffset past it.
			// With offset 5 and the bush at x 100, it rolls after the bird passes 105. The
			// releasing frame still returns without moving.
			waitForOvertake = absoluteOvertakeMeters > 0f
				? playerX < absoluteOvertakeMeters + SingletonManager.LevelManager.currentLevel.levelParameters.playerPosition.x
				: playerX - transform.position.x <= overtakeOffset;
			return;
		}

		Vector3 position = transform.position;
		float step = direction * speed * Time.deltaTime;
		Vector2 ground = SingletonManager.LevelManager.GroundPoint(new Vector2(position.x + step, position.y));
		transform.position = new Vector3(position.x + step, ground.y + size, position.z);
		// Rolling without slipping turns by distance over radius in radians, negated so forward
		// motion spins clockwise: a step of 0.1 on radius 0.5 turns about 11.5 degrees.
		transform.Rotate(new Vector3(0f, 0f, -step / Mathf.Max(size, 0.01f) * Mathf.Rad2Deg));
	}

	protected override Type HazardType()
	{
		return Type.Bush;
	}

	protected override bool ExplodeOnCollision(string otherTag, int otherLayer)
	{
		return otherLayer == LayerMask.NameToLayer("PlayerMesh") || otherLayer == LayerMask.NameToLayer("Shield");
	}

	protected override bool DangerousToPlayer()
	{
		return true;
	}

	protected override void Exploded(bool player)
	{
	}

	protected override float ExplosionVelocity()
	{
		return explosionVelocity;
	}

	protected override bool Tracked()
	{
		return true;
	}
}
