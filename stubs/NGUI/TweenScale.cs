// Stand-in for NGUI's TweenScale (NGUI is not available here): scales the local scale from `from` to `to`.
using UnityEngine;

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float at, bool isFinished)
    {
        transform.localScale = Vector3.Lerp(from, to, at);
    }
}
