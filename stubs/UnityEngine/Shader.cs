// Stand-in for UnityEngine.Shader (the engine is not available here): a shader made for any name asked; global shader values are taken and dropped, as nothing is rendered.
namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }

        public static void SetGlobalFloat(string propertyName, float value)
        {
        }

        public static void SetGlobalVector(string propertyName, Vector4 value)
        {
        }

        public static void SetGlobalMatrix(string propertyName, Matrix4x4 value)
        {
        }

        public static void WarmupAllShaders()
        {
        }
    }
}
