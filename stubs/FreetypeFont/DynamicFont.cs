// Stand-in for the FreeType font add-on's DynamicFont (not available here): a material holder; requesting characters does nothing.
using UnityEngine;

public class DynamicFont
{
    public Material material = new Material(Shader.Find("GUI/Text Shader"));

    public void RequestCharactersInTexture(string characters, int size, FontStyle style)
    {
    }
}
