// Stand-in for UnityEngine.Sprite (the engine is not available here): a part of a texture with a pivot and a pixels-per-unit scale, written from the game's calls.
namespace UnityEngine
{
    public class Sprite : Object
    {
        internal Bounds bounds;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The texture is dropped here; Unity keeps it.
            Vector3 size = new Vector3(rect.width, rect.height, 0f) / pixelsPerUnit;
            Vector3 center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
            return new Sprite { bounds = new Bounds(center, size) };
        }
    }
}
