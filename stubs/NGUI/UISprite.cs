// Stand-in for NGUI's UISprite (NGUI is not available here): a plain holder for the atlas and sprite name.
public class UISprite : UIBasicSprite
{
    public UIAtlas atlas;
    public string spriteName;
}
