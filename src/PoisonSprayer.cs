using UnityEngine;

// A poison sprayer on the ground: the bird that flies into its spray is poisoned (its PoisonEffect); a shield takes the spray instead.
public class PoisonSprayer : Hazard
{
	protected override Type HazardType()
	{
		return Type.Poison;
	}

	protected override bool ExplodeOnCollision(string otherTag, int otherLayer)
	{
		return otherLayer == LayerMask.NameToLayer("PlayerMesh") || otherLayer == LayerMask.NameToLayer("Shield");
	}

	protected override bool DangerousToPlayer()
	{
		return false;
	}

	protected override void Exploded(bool player)
	{
		if (player)
		{
			SingletonManager.StateManager.TriggerEvent(State.GameEventType.Poisoned);
		}
	}

	protected override float ExplosionVelocity()
	{
		return 0f;
	}

	protected override bool Tracked()
	{
		return true;
	}
}
