// Stand-in for NGUI's UIRect (NGUI is not available here): alpha and the anchor holders shared by widgets and panels, written from the game's calls.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public class AnchorPoint
    {
        public Transform target;
        public int absolute;
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();

    public abstract float alpha { get; set; }

    public bool isAnchored
    {
        get { return leftAnchor.target != null || bottomAnchor.target != null || rightAnchor.target != null || topAnchor.target != null; }
    }

    public UIRoot root
    {
        get { return NGUITools.FindInParents<UIRoot>(gameObject); }
    }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        leftAnchor.target = bottomAnchor.target = rightAnchor.target = topAnchor.target = go != null ? go.transform : null;
        leftAnchor.absolute = left;
        bottomAnchor.absolute = bottom;
        rightAnchor.absolute = right;
        topAnchor.absolute = top;
    }

    public void UpdateAnchors()
    {
    }
}
