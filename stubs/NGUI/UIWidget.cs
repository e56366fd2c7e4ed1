// Stand-in for NGUI's UIWidget (NGUI is not available here): a plain holder for size, colour and pivot, with corners computed from its Transform.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { Center, Left, Right }

    public Color color = Color.white;
    public Pivot pivot = Pivot.Center;
    public int width = 100;
    public int height = 100;
    public Material material;

    public override float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    public UIPanel panel
    {
        get { return NGUITools.FindInParents<UIPanel>(gameObject); }
    }

    // Bottom-left, top-left, top-right, bottom-right, in world space.
    public Vector3[] worldCorners
    {
        get
        {
            float x0 = pivot == Pivot.Left ? 0f : pivot == Pivot.Right ? -width : -0.5f * width;
            float y0 = -0.5f * height;
            Vector3[] corners = new Vector3[4];
            for (int i = 0; i < 4; i++)
            {
                float x = i < 2 ? x0 : x0 + width;
                float y = i == 0 || i == 3 ? y0 : y0 + height;
                corners[i] = transform.TransformPoint(new Vector3(x, y, 0f));
            }
            return corners;
        }
    }

    public void SetDimensions(int w, int h)
    {
        width = w;
        height = h;
    }

    // Left, top, right and bottom mid-points, relative to the given Transform.
    public Vector3[] GetSides(Transform relativeTo)
    {
        Vector3[] corners = worldCorners;
        Vector3[] sides = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            sides[i] = (corners[i] + corners[(i + 1) % 4]) * 0.5f;
            if (relativeTo != null)
            {
                sides[i] = relativeTo.InverseTransformPoint(sides[i]);
            }
        }
        return sides;
    }

    public void MakePixelPerfect()
    {
    }

    public void MarkAsChanged()
    {
    }
}
