/*
 * Scales the flame child to targetScale from the player's bounding sphere radius while the root
 * stays at unit scale, then shrinks the flame to zero as deactivation alpha rises.
 */
using UnityEngine;

public class RevivalFlame : AbstractSkillEffect {

    public Transform flameTransform;

    protected override float TargetScale() {
        return SingletonManager.Player.boundingSphereRadius;
    }

    public override void Enable() {
        base.Enable();
        transform.localScale = Vector3.one;
        flameTransform.localScale = Vector3.one * targetScale;
    }

    public override void Deactivating(float alpha) {
        flameTransform.localScale = Vector3.Lerp( Vector3.one * targetScale, Vector3.zero, alpha);
    }
}
