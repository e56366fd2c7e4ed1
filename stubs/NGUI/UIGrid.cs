// Stand-in for NGUI's UIGrid (NGUI is not available here): a plain holder for the cell layout; Reposition does nothing.
public class UIGrid : UIWidgetContainer
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;
    public bool repositionNow;

    public void Reposition()
    {
    }
}
