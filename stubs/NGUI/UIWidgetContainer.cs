// Stand-in for NGUI's UIWidgetContainer (NGUI is not available here): the common base of buttons, sliders, grids and tables.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
