// Stand-in for the FreeType font add-on's FontManager (not available here): mappings are ignored and every font gets a fresh DynamicFont.
using UnityEngine;

public static class FontManager
{
    public static void AddFreetypeMapping(Font font, FreetypeFont freetypeFont)
    {
    }

    public static DynamicFont GetDynamicFont(Font font)
    {
        return new DynamicFont();
    }
}
