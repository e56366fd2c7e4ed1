// Stand-in for UnityEngine.Font and FontStyle (the engine is not available here): the game only names them.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0
    }

    public class Font : Object
    {
    }
}
