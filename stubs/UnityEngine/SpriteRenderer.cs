// Stand-in for UnityEngine.SpriteRenderer (the engine is not available here): a holder written from the game's calls; its bounds are the sprite's.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        internal override Bounds LocalBounds()
        {
            return sprite != null ? sprite.bounds : new Bounds();
        }
    }
}
