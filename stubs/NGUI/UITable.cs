// Stand-in for NGUI's UITable (NGUI is not available here): Reposition does nothing.
public class UITable : UIWidgetContainer
{
    public void Reposition()
    {
    }
}
