// Stand-in for NGUI's TweenAlpha (NGUI is not available here): fades the alpha of the widget or panel on its object from `from` to `to`.
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    private float current = 1f;

    public float value
    {
        get
        {
            UIRect rect = GetComponent<UIRect>();
            return rect != null ? rect.alpha : current;
        }
    }

    protected override void OnUpdate(float at, bool isFinished)
    {
        current = Mathf.Lerp(from, to, at);
        UIRect rect = GetComponent<UIRect>();
        if (rect != null)
        {
            rect.alpha = current;
        }
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = Begin<TweenAlpha>(go, duration);
        tween.from = tween.value;
        tween.to = alpha;
        return tween;
    }
}
