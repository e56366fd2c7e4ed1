// Stand-in for NGUI's UIInput (NGUI is not available here): a plain holder for the default text and its label.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public string defaultText;
    public UILabel label;
}
