// Stand-in for NGUI's UIEventListener (NGUI is not available here): added on demand, it calls onClick when its object receives OnClick.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }

    protected void OnClick()
    {
        if (onClick != null)
        {
            onClick(gameObject);
        }
    }
}
