// Stand-in for NGUI's TweenRotation (NGUI is not available here): turns the local rotation between the Euler angles `from` and `to`.
using UnityEngine;

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float at, bool isFinished)
    {
        transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, at));
    }
}
