// Stand-in for NGUI's UIScrollView (NGUI is not available here): moving the content moves its Transform; no dragging or clipping.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public void ResetPosition()
    {
    }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
    }
}
