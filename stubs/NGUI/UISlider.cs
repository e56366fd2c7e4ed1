// Stand-in for NGUI's UISlider (NGUI is not available here): a progress bar the user can drag; everything it needs is inherited.
public class UISlider : UIProgressBar
{
}
