// Stand-in for NGUI's UIPanel (NGUI is not available here): a plain holder for alpha, depth, render queue, clip region and the static-widgets flag.
using UnityEngine;

public class UIPanel : UIRect
{
    public int depth;
    public int startingRenderQueue = 3000;
    public Vector4 baseClipRegion;
    public bool widgetsAreStatic;
    private float panelAlpha = 1f;

    public override float alpha
    {
        get { return panelAlpha; }
        set { panelAlpha = Mathf.Clamp01(value); }
    }
}
