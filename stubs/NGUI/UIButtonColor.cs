// Stand-in for NGUI's UIButtonColor (NGUI is not available here): the base of UIButton; the hover and press colours are not modelled.
public class UIButtonColor : UIWidgetContainer
{
}
