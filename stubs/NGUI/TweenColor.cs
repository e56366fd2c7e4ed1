// Stand-in for NGUI's TweenColor (NGUI is not available here): blends the colour of the widget on its object from `from` to `to`.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void OnUpdate(float at, bool isFinished)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = Color.Lerp(from, to, at);
        }
    }
}
