/*
 * Sizes the shield from the player's bounding sphere radius times the shield adjustment, plus a
 * fixed offset, and turns its collider off for the length of a teleport.
 */
using UnityEngine;

public class Shield : AbstractSkillEffect
{
    private const float RadiusOffset = 2f;
	
    protected override float TargetScale() 
	{
        var player = SingletonManager.Player;
		return player.boundingSphereRadius * player.shieldSphereAdjustment + RadiusOffset;
	}

	/// <summary>
	/// Paired with OnDisable, so only an enabled shield reacts to teleport events.
	/// </summary>
	private void OnEnable()
	{
		State.Messenger.teleportStarted += OnTeleportStart;
		State.Messenger.teleportEnded += OnTeleportEnd;
	}

	private void OnDisable()
	{
		State.Messenger.teleportStarted -= OnTeleportStart;
		State.Messenger.teleportEnded -= OnTeleportEnd;
	}

	private void OnTeleportStart()
	{
		GetComponent<Collider>().enabled = false;
	}

	private void OnTeleportEnd()
	{
		GetComponent<Collider>().enabled = true;
	}
}
