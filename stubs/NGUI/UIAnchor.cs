// Stand-in for NGUI's UIAnchor (NGUI is not available here): a plain holder for the pixel offset.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    /// <summary>
    /// NGUI's UIAnchor applies this to its object's position; here it is only kept.
    /// </summary>
    public Vector2 pixelOffset;
}
