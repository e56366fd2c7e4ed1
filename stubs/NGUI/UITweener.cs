// Stand-in for NGUI's UITweener (NGUI is not available here), written from the game's calls: while enabled it moves tweenFactor over
// `duration` seconds of RealTime (NGUI tweens ignore the time scale) and applies the value; a Once tween that reaches its end
// applies the end value, disables itself and runs onFinished once; a Loop tween wraps around.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop }

    public Style style = Style.Once;
    public float duration = 1f;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    private float factor;
    private int direction = 1;

    public float tweenFactor
    {
        get { return factor; }
        set { factor = Mathf.Clamp01(value); }
    }

    // Where a looping tween is in its cycle (0..1), so that copies need not move in step.
    public float phase
    {
        set { factor = value - (float)Math.Floor(value); }
    }

    public void PlayForward()
    {
        direction = 1;
        enabled = true;
    }

    public void PlayReverse()
    {
        direction = -1;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        factor = direction > 0 ? 0f : 1f;
        Sample(factor, false);
    }

    public void Sample(float at, bool isFinished)
    {
        OnUpdate(Mathf.Clamp01(at), isFinished);
    }

    protected abstract void OnUpdate(float at, bool isFinished);

    protected void Update()
    {
        factor += direction * (duration > 0f ? RealTime.deltaTime / duration : 1f);
        if (style == Style.Loop)
        {
            factor -= (float)Math.Floor(factor);
        }
        else if (factor <= 0f || factor >= 1f)
        {
            factor = Mathf.Clamp01(factor);
            Sample(factor, true);
            enabled = false;
            EventDelegate.Execute(onFinished);
            return;
        }
        Sample(factor, false);
    }

    // Finds or adds a T on go and starts it from the beginning; the caller sets from and to before the next frame.
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = go.GetComponent<T>();
        if (tween == null)
        {
            tween = go.AddComponent<T>();
        }
        tween.style = Style.Once;
        tween.duration = duration;
        tween.factor = 0f;
        tween.PlayForward();
        return tween;
    }
}
