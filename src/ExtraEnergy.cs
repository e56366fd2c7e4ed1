/*
 * Shows a growing energy bubble around the player while the skill runs. Enable restarts the
 * bubble's tweens from zero once per activation, and AlarmEnded plays the effect sound and re-arms
 * them for the next activation.
 */
using UnityEngine;

public class ExtraEnergy : AbstractSkillEffect {

    private const float RadiusOffset = 2.0f;

    /// <summary>
    /// Two units beyond the player's bounding sphere keeps the bubble outside the player's body.
    /// </summary>
    protected override float TargetScale()
    {
        // radius of energy bubble when the skill is active
        return SingletonManager.Player.boundingSphereRadius + RadiusOffset;
    }

    public override void Enable()
    {
        InitializeAsNeeded();
        // This guard keeps repeated Enable calls during one activation from rewinding the tweens.
        if (!tweenersStarted)
        {
            foreach (UITweener tweener in tweeners)
            {
                tweener.tweenFactor = 0.0f;
                tweener.PlayForward();
            }
        }
        gameObject.SetActive(true);
        tweenersStarted = true;
    }

    public override void AlarmEnded(){
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(effectSound);
        tweenersStarted = false;
    }
}
