// Stand-in for NGUI's UIScrollBar (NGUI is not available here): a slider; everything it needs is inherited.
public class UIScrollBar : UISlider
{
}
