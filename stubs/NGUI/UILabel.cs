// Stand-in for NGUI's UILabel (NGUI is not available here): a plain holder for text and font settings; nothing is rendered.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Crispness { Never, Always }
    public enum Effect { None }
    public enum Overflow { ShrinkContent, ResizeFreely }

    public string text;
    public int fontSize = 16;
    public Font trueTypeFont;
    public FontStyle fontStyle;
    public int spacingX;
    public Crispness keepCrispWhenShrunk;
    public Effect effectStyle;
    public Color effectColor = Color.black;
    public Overflow overflowMethod;
    public NGUIText.Alignment alignment;

    // As NGUI's: a label without a material of its own draws with its font's.
    public new Material material
    {
        get { return base.material != null ? base.material : trueTypeFont != null ? trueTypeFont.material : null; }
        set { base.material = value; }
    }

    public Vector2 printedSize
    {
        get { return new Vector2(width, height); }
    }

    public int GetRenderedFontSize(int size)
    {
        return size;
    }
}
