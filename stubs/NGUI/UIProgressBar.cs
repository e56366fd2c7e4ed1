// Stand-in for NGUI's UIProgressBar (NGUI is not available here): a value in 0..1 that runs its onChange handlers when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
    public UIWidget foregroundWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    private float current = 1f;

    public float value
    {
        get { return current; }
        set
        {
            float clamped = Mathf.Clamp01(value);
            if (clamped != current)
            {
                current = clamped;
                EventDelegate.Execute(onChange);
            }
        }
    }
}
