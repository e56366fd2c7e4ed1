using UnityEngine;

public class SuperMagnet : AbstractSkillEffect {

    public const float SuperMagnetRadius = 30f; // in km

    protected override float TargetScale() {
        // Diameter divided by the parent's x scale: a parent scale of 2 gives 60 / 2 = 30.
        return SuperMagnetRadius*2 / transform.parent.localScale.x; // In Unity units
    }
}
