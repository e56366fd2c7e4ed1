/*
 * Sizes the effect to the player's bounding sphere radius plus 2.5 units.
 */
using UnityEngine;

public class SlowMotion : AbstractSkillEffect
{
    private const float RadiusOffset = 2.5f;
	
    protected override float TargetScale() 
	{
        return SingletonManager.Player.boundingSphereRadius + RadiusOffset;
    }
}
