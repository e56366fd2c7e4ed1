// Stand-in for UnityEngine.TextMesh (the engine is not available here): holds the text it shows.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text { get; set; }
    }
}
