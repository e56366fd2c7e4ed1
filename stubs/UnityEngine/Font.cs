// Stand-in for UnityEngine.Font and FontStyle (the engine is not available here): the game names them and takes a font's material.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0
    }

    public class Font : Object
    {
        // A font draws with its own material (its glyph texture), which Unity makes with the font.
        public Material material { get; set; } = new Material((Shader)null) { name = "Font Material" };
    }
}
