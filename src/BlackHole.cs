using JetBrains.Annotations;
using UnityEngine;

// A black hole that moves like the other movable hazards. It captures the bird that touches it, which blocks the special
// skill (GameSession.capturedByBlackhole), and swallows it: the run ends whatever the energy, shield or revival.
public class BlackHole : MovableHazard
{
	[UsedImplicitly]
	private void Update()
	{
		UpdateMovement();
	}

	protected override Type HazardType()
	{
		return Type.Blackhole;
	}

	protected override bool ExplodeOnCollision(string otherTag, int otherLayer)
	{
		return otherLayer == LayerMask.NameToLayer("PlayerMesh");
	}

	protected override bool DangerousToPlayer()
	{
		return false;
	}

	protected override void Exploded(bool player)
	{
		if (player)
		{
			SingletonManager.StateManager.gameSession.capturedByBlackhole = true;
			SingletonManager.StateManager.TriggerEvent(State.GameEventType.GameOver);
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
