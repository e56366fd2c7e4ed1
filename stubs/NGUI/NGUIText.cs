// Stand-in for NGUI's NGUIText (NGUI is not available here): the text modes the game sets and the label alignment enum.
public static class NGUIText
{
    public enum Alignment { Left, Right }

    public static bool rightToLeftMode;
    public static bool eastAsianMode;
}
