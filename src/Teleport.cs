/*
 * Keeps the root at unit scale while the teleport child grows from zero to targetScale during
 * activation and shrinks back to zero during deactivation. Vector3.Lerp clamps alpha to the range
 * zero to one.
 */
using UnityEngine;

public class Teleport : AbstractSkillEffect {

    public Transform teleportTransform;

    protected override float TargetScale() {
        return SingletonManager.Player.boundingSphereRadius;
    }

    public override void Enable() {
        base.Enable();
        transform.localScale = Vector3.one;
    }
	
    public override void Activating( float alpha) {
        teleportTransform.localScale = Vector3.Lerp( Vector3.zero, Vector3.one * targetScale, alpha);
    }
	
    public override void Deactivating( float alpha) {
        teleportTransform.localScale = Vector3.Lerp( Vector3.one * targetScale, Vector3.zero, alpha);
    }
}
