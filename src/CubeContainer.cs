using UnityEngine;

// The parent of a row of ice or pillar cubes. It moves the row like other movable hazards; when one cube is hit
// the whole row explodes and the level's goals count it once.
public class CubeContainer : MovableHazard
{
	public Type hazardType = Type.IceCube;

	private bool exploded;

	public void Initialize()
	{
		exploded = false;
	}

	private void Update()
	{
		UpdateMovement();
	}

	public void ExplodeAll(Vector3 position, bool hurtPlayer)
	{
		if (exploded)
		{
			return;
		}
		exploded = true;
		SingletonManager.StateManager.GoalManager.TrackHazard(hazardType, hurtPlayer);
		foreach (ObstacleCube cube in GetComponentsInChildren<ObstacleCube>())
		{
			cube.AnimateExplosion();
		}
	}

	protected override Type HazardType()
	{
		return hazardType;
	}

	protected override bool ExplodeOnCollision(string otherTag, int otherLayer)
	{
		return false;
	}

	protected override bool DangerousToPlayer()
	{
		return false;
	}

	protected override void Exploded(bool player)
	{
	}

	protected override float ExplosionVelocity()
	{
		return 0f;
	}

	protected override bool Tracked()
	{
		return false;
	}
}
