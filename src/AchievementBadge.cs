/*
 * Shows an achievement badge as on or off by setting its scale tween to one end, or plays the
 * tween from zero with an optional sound when animated. Initialize and the non-animated branch of
 * SetCompletion both sample the tween at factor 0 or 1 and then disable it, so it holds that end
 * pose.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class AchievementBadge : MonoBehaviour
{
    public bool BadgeActivated { get; private set; }
    public TweenScale scaleTweener;
    [SoundGroup]
    public string badgeAnimationSound;

    public void Initialize(bool active)
    {
        this.scaleTweener.tweenFactor = active ? 1 : 0;
        this.scaleTweener.Sample(active ? 1 : 0, true);
        this.scaleTweener.enabled = false;
        BadgeActivated = active;
    }

    public void SetCompletion(bool completed, bool animated)
    {
        if (animated)
        {
            this.scaleTweener.tweenFactor = 0f;
            this.scaleTweener.Sample(0f, false);
            this.scaleTweener.PlayForward();

            if (!string.IsNullOrEmpty(badgeAnimationSound))
            {
                MasterAudio.PlaySoundAndForget(badgeAnimationSound);
            }

            // The animated branch sets BadgeActivated whatever value completed has.
            BadgeActivated = true;
        }
        else
        {
            this.scaleTweener.tweenFactor = completed ? 1 : 0;
            this.scaleTweener.Sample(completed ? 1 : 0, true);
            this.scaleTweener.enabled = false;
        }
    }
}
