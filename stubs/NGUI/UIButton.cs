// Stand-in for NGUI's UIButton (NGUI is not available here): keeps its onClick handlers and runs them when it receives OnClick.
using System.Collections.Generic;

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    protected void OnClick()
    {
        if (enabled)
        {
            EventDelegate.Execute(onClick);
        }
    }
}
