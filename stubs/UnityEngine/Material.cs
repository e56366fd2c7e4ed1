// Stand-in for UnityEngine.Material (the engine is not available here): a holder of a shader and its property values, written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            renderQueue = source.renderQueue;
            properties = new Dictionary<string, object>(source.properties);
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }
        /// <summary>
        /// Fixed at 2000 here, while Unity starts from the render queue of the material's shader.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public void SetFloat(string propertyName, float value)
        {
            properties[propertyName] = value;
        }

        public void SetVector(string propertyName, Vector4 value)
        {
            properties[propertyName] = value;
        }

        public void SetColor(string propertyName, Color value)
        {
            properties[propertyName] = value;
        }
    }
}
