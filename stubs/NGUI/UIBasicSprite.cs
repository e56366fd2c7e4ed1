// Stand-in for NGUI's UIBasicSprite (NGUI is not available here): the fill amount shared by sprites and textures, kept and given back.
public abstract class UIBasicSprite : UIWidget
{
    public float fillAmount = 1f;
}
