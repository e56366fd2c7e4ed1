using JetBrains.Annotations;
using UnityEngine;

// A bomb hanging in the air (in formations, see AirbombData), moving like the other movable hazards. It blows up on
// the bird or its shield: the blast throws the bird (see Bird.HazardCollision) unless the shield takes it.
public class Airbomb : MovableHazard
{
	public float explosionVelocity = 15f;

	[UsedImplicitly]
	private void Update()
	{
		UpdateMovement();
	}

	protected override Type HazardType()
	{
		return Type.Airbomb;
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
