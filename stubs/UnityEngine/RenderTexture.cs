// Stand-in for UnityEngine.RenderTexture and RenderTextureFormat (the engine is not available here): a target a camera would draw into; nothing is drawn.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTextureFormat format { get; set; }
    }
}
