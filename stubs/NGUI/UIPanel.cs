// Stand-in for NGUI's UIPanel (NGUI is not available here): a plain holder for alpha, depth, render queue and clip region.
using UnityEngine;

public class UIPanel : UIRect
{
    public int depth;
    public int startingRenderQueue = 3000;
    public Vector4 baseClipRegion;
    private float panelAlpha = 1f;

    public override float alpha
    {
        get { return panelAlpha; }
        set { panelAlpha = Mathf.Clamp01(value); }
    }
}
